// Reports a failure of the assembly's own code with the object it happened in; the callers rethrow.
using System;
using System.Diagnostics;

namespace EmbeddedAssemblies
{
    internal static class ExceptionReporter
    {
        internal static void Report(Exception ex, object context)
        {
            Trace.TraceError("failure: {0} [{1}]", ex, context == null ? "null" : context.ToString());
        }
    }
}
