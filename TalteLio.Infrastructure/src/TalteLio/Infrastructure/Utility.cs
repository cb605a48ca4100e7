using System;
using System.Diagnostics;

namespace TalteLio.Infrastructure
{
  /// <summary>
  /// Writes errors to the program's log (the Trace listeners set in its configuration).
  /// </summary>
  public static class Utility
  {
    public static void LogError(Exception ex)
    {
      Trace.TraceError("{0}", ex);
    }

    /// <summary>
    /// Logs the error with the type of the object it arose in.
    /// </summary>
    public static void LogError(Exception ex, object source)
    {
      Trace.TraceError("{0}: {1}", source?.GetType().FullName, ex);
    }

    /// <summary>
    /// Logs the error with the type of the object it arose in and the id of the record it concerned.
    /// </summary>
    public static void LogError(Exception ex, object source, Guid id)
    {
      Trace.TraceError("{0} ({1}): {2}", source?.GetType().FullName, id, ex);
    }
  }
}
