// Reports a failure of the assembly's own code with the values in play; the callers rethrow.
using System;
using System.Diagnostics;
using System.Linq;

namespace App
{
    internal static class ErrorReporter
    {
        /// <summary>
        /// All six entry points do the same thing, and the name makes no difference to the output.
        /// </summary>
        internal static void Report(Exception ex, params object[] context) { ReportWithLocals(ex, context); }
        internal static void ReportWithValue(Exception ex, params object[] context) { ReportWithLocals(ex, context); }
        internal static void ReportWithState(Exception ex, params object[] context) { ReportWithLocals(ex, context); }
        internal static void ReportError(Exception ex, params object[] context) { ReportWithLocals(ex, context); }
        internal static void ReportError2(Exception ex, params object[] context) { ReportWithLocals(ex, context); }
        internal static void ReportError9(Exception ex, params object[] context) { ReportWithLocals(ex, context); }

        internal static void ReportWithLocals(Exception ex, object[] context)
        {
            // A null array gives empty brackets and a null element gives the text "null": (5,
            // null, "a") gives "5, null, a".
            string values = context == null ? "" : string.Join(", ", context.Select(c => c == null ? "null" : c.ToString()));
            // Nothing is thrown here. The entry reaches the Trace listeners only when TRACE is
            // defined at compile time.
            Trace.TraceError("failure: {0} [{1}]", ex, values);
        }
    }
}
