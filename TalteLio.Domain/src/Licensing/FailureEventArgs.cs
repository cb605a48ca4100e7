using System;

namespace Licensing
{
	/// <summary>
	/// Carries a captured exception and its context for error reporting. StartedAt and EndedAt are
	/// stored as given. Nothing here sets them.
	/// </summary>
	internal class FailureEventArgs : EventArgs
	{
		internal Exception CapturedError;

		internal ErrorContext CapturedContext;

		internal DateTime StartedAt;

		internal DateTime EndedAt;

		internal FailureEventArgs()
		{
		}

		/// <summary>
		/// Read-only views of the fields, which are set directly inside the assembly.
		/// </summary>
		public ErrorContext Context
		{
			get
			{
				try
				{
					return CapturedContext;
				}
				catch (Exception ex)
				{
					ErrorReporter.Report(ex, this);
					throw;
				}
			}
		}

		public Exception Exception
		{
			get
			{
				try
				{
					return CapturedError;
				}
				catch (Exception ex)
				{
					ErrorReporter.Report(ex, this);
					throw;
				}
			}
		}
	}
}
