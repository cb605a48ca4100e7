/*
 * Runs a chain of checks for this descriptor and collects their results as bits in Status.
 * CheckLicense first resets Status and stops early if IsKeyValid fails. Otherwise each later check
 * runs only when its mask of Flags differs from a pooled value, and any check that fails ORs its
 * own pooled bit into Status. Along the way it may start monitor and watchdog threads, a named
 * instance mutex and two ScheduledTimers, and it records caught exceptions in ErrorLog keyed by an
 * AccessFlags value. ComputeToken separately encodes GetTokenBytes as Base64.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Threading;

namespace App
{
	internal partial class AssemblyDescriptor
	{
		[MethodImpl (MethodImplOptions.PreserveSig)]
		public string ComputeToken ()
		{
			// c starts as the empty string so that both the early return and the error report see
			// a defined value.
			string c = default (string);
			byte[] d = default (byte[]);
			try {
				c = string.Empty;
				d = GetTokenBytes ();
				// A null or empty byte array yields the empty string rather than an empty Base64
				// encoding.
				if (ArrayHelper.IsNullOrEmpty (d))
					return c;
				c = Convert.ToBase64String (d);
				return c;
			} catch (Exception exception_d) {
				// The partial result and the raw bytes are passed to the reporter before the
				// exception is rethrown unchanged.
				ErrorReporter.ReportError2 (exception_d, this, c, d);
				throw;
			}
		}

		/// <summary>
		/// Virtual, so a subclass can override it; the base answer is just whether a pooled integer
		/// is nonzero.
		/// </summary>
		internal virtual bool IsNetworkAvailable ()
		{
			try {
				return (ConstantPool.GetInt (6507) != 0);
			} catch (Exception ex) {
				ErrorReporter.ReportError (ex, this);
				throw;
			}
		}

		internal virtual bool IsSessionActive ()
		{
			try {
				return (ConstantPool.GetInt (6511) != 0);
			} catch (Exception ex) {
				ErrorReporter.ReportError (ex, this);
				throw;
			}
		}

		/// <summary>
		/// Returns the combined failure bits, or the pooled fallback Status if an unexpected
		/// exception escapes the checks.
		/// </summary>
		internal AccessFlags CheckLicense ()
		{
			Exception ex = default (Exception);
			Exception ex2 = default (Exception);
			int num = default (int);
			int num2 = default (int);
			int num3 = default (int);
			Exception ex3 = default (Exception);
			Exception ex4 = default (Exception);
			AccessFlags result = default (AccessFlags);
			DateTime dateTime = default (DateTime);
			try {
				try {
					// Status is overwritten, not ORed, so bits from an earlier call do not carry
					// over.
					Status = (AccessFlags)ConstantPool.GetInt (6515);
					// An invalid key returns at once with one bit set, so none of the threads,
					// timers or later checks are started.
					if (!IsKeyValid ()) {
						Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6519));
						result = Status;
						return result;
					}
					// Same gate pattern as every block below: the check runs only when Flags
					// masked by one pooled value differs from another pooled value.
					if (((int)Flags & ConstantPool.GetInt (6523)) != ConstantPool.GetInt (6527)) {
						// Under these conditions the monitor thread starts and InitializeState is
						// skipped; otherwise the state is initialised first and the threads depend
						// on the resulting Status.
						if (this.IsSessionActive () && IsInteractive && !IsMonitorDisabled ()) {
							monitorEvent = new ManualResetEvent (ConstantPool.GetInt (6531) != 0);
							monitorThread = new Thread (new ThreadStart (MonitorLoop));
							monitorThread.Start ();
						} else {
							InitializeState ();
							if (((int)Status & ConstantPool.GetInt (6535)) == 0) {
								// The watchdog thread starts only when the network answer,
								// IsTrialEnabled and a RetryCount above a pooled threshold all
								// agree.
								if (this.IsNetworkAvailable () && IsTrialEnabled && RetryCount > ConstantPool.GetInt (6539)) {
									watchdogEvent = new ManualResetEvent (ConstantPool.GetInt (6543) != 0);
									watchdogThread = new Thread (new ThreadStart (WatchdogLoop));
									watchdogThread.Start ();
								}
								if (this.IsSessionActive ()) {
									if (IsInteractive) {
										if (!IsMonitorDisabled ()) {
											monitorEvent = new ManualResetEvent (ConstantPool.GetInt (6547) != 0);
											monitorThread = new Thread (new ThreadStart (MonitorLoop));
											monitorThread.Start ();
										}
									}
								}
							}
						}
					}
					if (IsTampered ())
						Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6551));
					// RefreshInfo runs before the signature, expiry and Info checks that follow.
					if (((int)Flags & ConstantPool.GetInt (6555)) != ConstantPool.GetInt (6559))
						RefreshInfo ();
					if (((int)Flags & ConstantPool.GetInt (6563)) != ConstantPool.GetInt (6567)) {
						if (!VerifySignature ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6571));
					}
					if (((int)Flags & ConstantPool.GetInt (6575)) != ConstantPool.GetInt (6579)) {
						if (DateTime.Now > ExpiryTime)
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6583));
					}
					if (((int)Flags & ConstantPool.GetInt (6587)) != ConstantPool.GetInt (6591)) {
						// Two separate LicenseManager.UsageMode tests are made, each paired with
						// its own Flags mask, so each usage mode can set its own bit.
						if ((int)LicenseManager.UsageMode == ConstantPool.GetInt (6595) && ((int)Flags & ConstantPool.GetInt (6599)) == ConstantPool.GetInt (6603))
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6607));
						if ((int)LicenseManager.UsageMode == 0 && ((int)Flags & ConstantPool.GetInt (6611)) == ConstantPool.GetInt (6615))
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6619));
					}
					if (((int)Flags & ConstantPool.GetInt (6623)) != ConstantPool.GetInt (6627)) {
						// Info is refreshed here so that IsChanged and the Major, Minor and Build
						// comparisons below read current values.
						Info.Refresh ();
					}
					if (((int)Flags & ConstantPool.GetInt (6631)) != ConstantPool.GetInt (6635)) {
						if (Info.IsChanged)
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6639));
					}
					if (((int)Flags & ConstantPool.GetInt (6643)) != ConstantPool.GetInt (6647)) {
						// The version checks use a strict greater-than, so a value equal to
						// MinMajor, MinMinor or MinBuild sets no bit.
						if (Info.Major > MinMajor)
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6651));
					}
					if (((int)Flags & ConstantPool.GetInt (6655)) != ConstantPool.GetInt (6659)) {
						if (Info.Minor > MinMinor)
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6663));
					}
					if (((int)Flags & ConstantPool.GetInt (6667)) != ConstantPool.GetInt (6671)) {
						if (Info.Build > MinBuild)
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6675));
					}
					if (((int)Flags & ConstantPool.GetInt (6679)) != ConstantPool.GetInt (6683)) {
						try {
							// The mutex name is a pooled string prefix joined with MutexName.
							instanceMutex = new NamedMutex (FirstId, FirstId, StringTable.Get (3168) + MutexName);
							// If the wait fails, the mutex is closed and a bit is set, and
							// checking continues rather than returning.
							if (!instanceMutex.WaitOne (ConstantPool.GetInt (6687), ConstantPool.GetInt (6691) != 0)) {
								CloseInstanceMutex (ConstantPool.GetInt (6695) != 0);
								Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6699));
							}
						} catch (Exception _ex) {
							// A failure while creating or waiting on the mutex is stored in
							// ErrorLog, the mutex is closed, and a bit is set without aborting the
							// other checks.
							ex = _ex;
							CloseInstanceMutex (ConstantPool.GetInt (6703) != 0);
							ErrorLog [(object)(AccessFlags)ConstantPool.GetInt (6707)] = ex;
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6711));
						}
					}
					if (((int)Flags & ConstantPool.GetInt (6715)) != ConstantPool.GetInt (6719)) {
						try {
							// The first timer's first argument is PeriodFactor times two pooled
							// factors, cast to uint; an exception stops the timer and is logged
							// like the mutex case.
							firstTimer = new ScheduledTimer ((uint)(PeriodFactor * ConstantPool.GetInt (6723) * ConstantPool.GetInt (6727)), (uint)ConstantPool.GetInt (6731), new EventHandler (OnFirstTimer));
						} catch (Exception _ex2) {
							ex2 = _ex2;
							StopFirstTimer ();
							ErrorLog [(object)(AccessFlags)ConstantPool.GetInt (6735)] = ex2;
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6739));
						}
					}
					if (((int)Flags & ConstantPool.GetInt (6743)) != ConstantPool.GetInt (6747)) {
						try {
							// Remaining days are TrialDays minus Info.ElapsedDays; for example, 30
							// and 31 give -1, which is compared against a pooled threshold.
							num = TrialDays - Info.ElapsedDays;
							if (num <= ConstantPool.GetInt (6751)) {
								Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6755));
							} else {
								num2 = DefaultDimension;
								num3 = DefaultDimension;
								// The second timer is created only while days remain, and both of
								// its arguments are DefaultDimension scaled by pooled factors.
								secondTimer = new ScheduledTimer ((uint)(num2 * ConstantPool.GetInt (6759) * ConstantPool.GetInt (6763)), (uint)(num3 * ConstantPool.GetInt (6767) * ConstantPool.GetInt (6771)), new EventHandler (OnSecondTimer));
							}
						} catch (Exception _ex3) {
							ex3 = _ex3;
							StopSecondTimer ();
							ErrorLog [(object)(AccessFlags)ConstantPool.GetInt (6775)] = ex3;
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6779));
						}
					}
					if (((int)Flags & ConstantPool.GetInt (6783)) != ConstantPool.GetInt (6787)) {
						if (!CheckIntegrity ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6791));
					}
					if (((int)Flags & ConstantPool.GetInt (6795)) != ConstantPool.GetInt (6799)) {
						if (!CheckHost ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6803));
					}
					if (((int)Flags & ConstantPool.GetInt (6807)) != ConstantPool.GetInt (6811)) {
						if (!CheckAssembly ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6815));
					}
					if (((int)Flags & ConstantPool.GetInt (6819)) != ConstantPool.GetInt (6823)) {
						if (NativeDebugCheck.IsUnderDebugger ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6827));
					}
					if (((int)Flags & ConstantPool.GetInt (6831)) != ConstantPool.GetInt (6835)) {
						if (!CheckRuntime ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6839));
					}
					if (((int)Flags & ConstantPool.GetInt (6843)) != ConstantPool.GetInt (6847)) {
						// Compares file times: if BaseTime plus a pooled number of hours is still
						// later than now, a bit is set.
						dateTime = BaseTime.AddHours (ConstantPool.GetDouble (6851));
						long num4 = dateTime.ToFileTime ();
						dateTime = DateTime.Now;
						if (num4 > dateTime.ToFileTime ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6859));
					}
					if (((int)Flags & ConstantPool.GetInt (6863)) != ConstantPool.GetInt (6867)) {
						if (!CheckClock ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6871));
					}
					// This gate reads Modes instead of Flags and tests the masked value against
					// zero.
					if (((int)Modes & ConstantPool.GetInt (6875)) != 0) {
						if (this.ProbeEnvironment ())
							Status = (AccessFlags)((int)Status | ConstantPool.GetInt (6879));
					}
					// Session is refreshed only when no exception escaped the checks above it.
					Session.Refresh ();
				} catch (Exception _ex4) {
					ex4 = _ex4;
					ErrorLog [(object)(AccessFlags)ConstantPool.GetInt (6883)] = ex4;
					// Any unexpected exception replaces Status wholesale with a pooled value,
					// discarding the bits collected so far.
					Status = (AccessFlags)ConstantPool.GetInt (6887);
				}
				return Status;
			} catch (Exception outer) {
				// The outer handler passes every local to the reporter and rethrows; it fires only
				// if logging or the inner handler itself throws.
				ErrorReporter.ReportError9 (outer, this, ex, ex2, num, num2, num3, ex3, ex4, result, dateTime);
				throw;
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private bool ProbeEnvironment ()
		{
			try {
				try {
					// Any exception from CheckProcessFlags is swallowed here and replaced by a
					// pooled boolean.
					return CheckProcessFlags ();
				} catch {
				}
				return ConstantPool.GetInt (6963) != 0;
			} catch (Exception ex) {
				ErrorReporter.ReportError (ex, this);
				throw;
			}
		}

		private bool CheckProcessFlags ()
		{
			Exception ex = default (Exception);
			bool result = default (bool);
			try {
				try {
					// The masked process flags become 1 or 0, and that number is then compared
					// with a pooled integer to give the result.
					result = ((ProcessInfo.GetFlags (ConstantPool.GetInt (6967)) & ConstantPool.GetInt (6971)) == ConstantPool.GetInt (6975) ? 1 : 0) == ConstantPool.GetInt (6979);
				} catch (Exception _ex) {
					ex = _ex;
					ErrorLog [(object)(AccessFlags)ConstantPool.GetInt (6983)] = ex;
					// On failure the exception is logged under a pooled AccessFlags key and a
					// pooled boolean is returned.
					result = ConstantPool.GetInt (6987) != 0;
				}
				return result;
			} catch (Exception outer) {
				ErrorReporter.ReportError2 (outer, this, ex, result);
				throw;
			}
		}
	}
}
