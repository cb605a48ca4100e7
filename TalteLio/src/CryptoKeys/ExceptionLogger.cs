// Reports a failure of the assembly's own code with the values in play; the callers rethrow.
using System;
using System.Diagnostics;
using System.Linq;

namespace CryptoKeys
{
    internal static class ExceptionLogger
    {
        /// <summary>
        /// The number in each name is how many values it packs into the array for ReportArray.
        /// </summary>
        internal static void Report1(Exception ex, object a) { ReportArray(ex, new[] { a }); }
        internal static void Report2(Exception ex, object a, object b) { ReportArray(ex, new[] { a, b }); }
        internal static void Report3(Exception ex, object a, object b, object c) { ReportArray(ex, new[] { a, b, c }); }
        internal static void Report4(Exception ex, object a, object b, object c, object d) { ReportArray(ex, new[] { a, b, c, d }); }
        internal static void Report5(Exception ex, object a, object b, object c, object d, object e) { ReportArray(ex, new[] { a, b, c, d, e }); }
        internal static void Report6(Exception ex, object a, object b, object c, object d, object e, object f) { ReportArray(ex, new[] { a, b, c, d, e, f }); }
        internal static void Report7(Exception ex, object a, object b, object c, object d, object e, object f, object g) { ReportArray(ex, new[] { a, b, c, d, e, f, g }); }
        internal static void Report9(Exception ex, object a, object b, object c, object d, object e, object f, object g, object h, object i) { ReportArray(ex, new[] { a, b, c, d, e, f, g, h, i }); }

        internal static void ReportArray(Exception ex, object[] locals)
        {
            // A null value prints as "null" and a null array as an empty list.
            string values = locals == null ? "" : string.Join(", ", locals.Select(l => l == null ? "null" : l.ToString()));
            // The exception's full text, stack trace included, goes to the trace listeners at
            // error level. Nothing is thrown here.
            Trace.TraceError("failure: {0} [{1}]", ex, values);
        }
    }
}
