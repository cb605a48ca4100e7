// Reports a failure of the assembly's own code with the values in play; the callers rethrow.
using System;
using System.Diagnostics;
using System.Linq;

namespace Licensing
{
    /// <summary>
    /// Every method here only writes a trace line; none throws or keeps the exception. The names
    /// change just the label: Report, AddObjectToErrorData and LogFailure all write "failure".
    /// </summary>
    internal static class ErrorReporter
    {
        internal static void Report(Exception ex, params object[] context) { Write("failure", ex, context); }
        internal static void AddObjectToErrorData(Exception ex, params object[] context) { Write("failure", ex, context); }
        internal static void LogFailure(Exception ex, params object[] context) { Write("failure", ex, context); }
        internal static void LogGetFailure(Exception ex, params object[] context) { Write("get", ex, context); }
        internal static void LogSetFailure(Exception ex, params object[] context) { Write("set", ex, context); }
        internal static void LogMethodFailure(Exception ex, params object[] context) { Write("method", ex, context); }
        internal static void LogBlockCopyFailure(Exception ex, params object[] context) { Write("block copy", ex, context); }
        internal static void LogChangedDataFailure(Exception ex, params object[] context) { Write("changed data", ex, context); }
        internal static void LogConcatFailure(Exception ex, params object[] context) { Write("concat", ex, context); }
        internal static void LogConvertFailure(Exception ex, params object[] context) { Write("convert", ex, context); }
        internal static void LogCopyFailure(Exception ex, params object[] context) { Write("copy", ex, context); }
        internal static void LogFormatFailure(Exception ex, params object[] context) { Write("format", ex, context); }
        internal static void LogPaddingFailure(Exception ex, params object[] context) { Write("padding", ex, context); }
        internal static void LogParseFailure(Exception ex, params object[] context) { Write("parse", ex, context); }
        internal static void LogSliceFailure(Exception ex, params object[] context) { Write("slice", ex, context); }
        internal static void LogSplitFailure(Exception ex, params object[] context) { Write("split", ex, context); }

        private static void Write(string kind, Exception ex, object[] context)
        {
            // A null context array gives an empty list, and null entries print as "null", so one
            // missing value still lets the rest be written.
            string values = context == null ? "" : string.Join(", ", context.Select(c => c == null ? "null" : c.ToString()));
            // Trace.TraceError is compiled only when TRACE is defined, and it reaches only the
            // configured trace listeners.
            Trace.TraceError("{0} failed: {1} [{2}]", kind, ex, values);
        }
    }
}
