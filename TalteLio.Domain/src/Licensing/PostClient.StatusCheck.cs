/*
 * Works out a license status as a set of TraceFlags bits and turns the stored key bytes into a
 * Base64 string. EvaluateLicenseStatus resets the shared ErrorKey and stops early if Verify fails.
 * Otherwise it may start monitor and worker threads, then runs a series of checks, each gated by a
 * test on State, and ORs one bit into ErrorKey for each failure. An exception from a single check
 * is stored in Errors under a TraceFlags key. An exception that escapes the whole body overwrites
 * ErrorKey with one value. Every threshold and bit comes from NumericConstants lookups.
 */
#pragma warning disable
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Licensing
{
    internal partial class PostClient
    {
        /// <summary>
        /// Returns string.Empty when StringUtilities.IsNullOrEmpty accepts the bytes from
        /// ReadKeyBytes; otherwise it returns their Base64 encoding, so three bytes give four
        /// characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        public string GetBase64Key()
        {
            string key = string.Empty;
            byte[] keyBytes = ReadKeyBytes();
            if (StringUtilities.IsNullOrEmpty(keyBytes))
            {
                return key;
            }
            key = Convert.ToBase64String(keyBytes);
            return key;
        }

        /// <summary>
        /// The base version reads a stored integer and treats any nonzero value as set; the method
        /// is virtual, so a subclass can replace it.
        /// </summary>
        internal virtual bool IsPrimaryFlagSet()
        {
            return NumericConstants.ReadInt32(7207) != 0;
        }

        /// <summary>
        /// Same nonzero test as IsPrimaryFlagSet, but on a different stored integer.
        /// </summary>
        internal virtual bool IsSecondaryFlagSet()
        {
            return NumericConstants.ReadInt32(7211) != 0;
        }

        /// <summary>
        /// The result is also left in the ErrorKey property, because the method builds it there
        /// rather than in a local.
        /// </summary>
        internal TraceFlags EvaluateLicenseStatus()
        {
            try
            {
                // Assigning instead of OR-ing here clears any bits left from an earlier call;
                // every later failure is added with OR.
                ErrorKey = (TraceFlags)NumericConstants.ReadInt32(7215);
                // A failed Verify returns at once with one extra bit and skips thread startup,
                // Metrics updates, Monitor.RecordLaunch and every check below.
                if (!Verify())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7219);
                    return ErrorKey;
                }

                // Every gated block uses the same test: mask State with one constant and run the
                // block only when the result differs from a second constant.
                if (((int)State & NumericConstants.ReadInt32(7223)) != NumericConstants.ReadInt32(7227))
                {
                    // In this branch PrepareChecks is skipped, so the worker thread is never
                    // started when the monitor starts here.
                    if (IsSecondaryFlagSet() && IsActive3 && !IsMonitorRunning())
                    {
                        stopEvent = new ManualResetEvent(NumericConstants.ReadInt32(7231) != 0);
                        monitor = new Thread(MonitorLoop);
                        monitor.Start();
                    }
                    else
                    {
                        PrepareChecks();
                        // Threads start only when PrepareChecks left the tested ErrorKey bits
                        // clear.
                        if (((int)ErrorKey & NumericConstants.ReadInt32(7235)) == 0)
                        {
                            // Generation must exceed a stored threshold, and readyEvent is
                            // assigned before the worker thread starts.
                            if (IsPrimaryFlagSet() && IsEnabled3 && Generation > NumericConstants.ReadInt32(7239))
                            {
                                readyEvent = new ManualResetEvent(NumericConstants.ReadInt32(7243) != 0);
                                worker = new Thread(WorkerLoop);
                                worker.Start();
                            }
                            // Guarded again by IsMonitorRunning, so a running monitor is not
                            // joined by a second thread and event.
                            if (IsSecondaryFlagSet() && IsActive3 && !IsMonitorRunning())
                            {
                                stopEvent = new ManualResetEvent(NumericConstants.ReadInt32(7247) != 0);
                                monitor = new Thread(MonitorLoop);
                                monitor.Start();
                            }
                        }
                    }
                }

                if (HasViolation())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7251);
                }

                if (((int)State & NumericConstants.ReadInt32(7255)) != NumericConstants.ReadInt32(7259))
                {
                    RefreshUsage();
                }

                if (((int)State & NumericConstants.ReadInt32(7263)) != NumericConstants.ReadInt32(7267)
                    && !IsMachineValid())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7271);
                }

                // Compares against local wall-clock time, so changing the system clock changes
                // this result.
                if (((int)State & NumericConstants.ReadInt32(7275)) != NumericConstants.ReadInt32(7279)
                    && DateTime.Now > ExpiresAt)
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7283);
                }

                if (((int)State & NumericConstants.ReadInt32(7287)) != NumericConstants.ReadInt32(7291))
                {
                    // The first branch compares UsageMode with a stored number and the second with
                    // LicenseUsageMode.Runtime; each adds its own bit when its extra State test
                    // also matches.
                    if ((int)LicenseManager.UsageMode == NumericConstants.ReadInt32(7295)
                        && ((int)State & NumericConstants.ReadInt32(7299)) == NumericConstants.ReadInt32(7303))
                    {
                        ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7307);
                    }
                    if (LicenseManager.UsageMode == LicenseUsageMode.Runtime
                        && ((int)State & NumericConstants.ReadInt32(7311)) == NumericConstants.ReadInt32(7315))
                    {
                        ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7319);
                    }
                }

                if (((int)State & NumericConstants.ReadInt32(7323)) != NumericConstants.ReadInt32(7327))
                {
                    // Runs before the Metrics checks that follow, so any counters it updates are
                    // current when they are read.
                    Metrics.RecordLaunch();
                }

                if (((int)State & NumericConstants.ReadInt32(7331)) != NumericConstants.ReadInt32(7335)
                    && Metrics.IsActivated)
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7339);
                }

                // DaysSinceInstall is compared with EndOffset here, LaunchCount with StartDay and
                // RemainingUses with EndDay below; only a value strictly greater than its limit
                // adds a bit.
                if (((int)State & NumericConstants.ReadInt32(7343)) != NumericConstants.ReadInt32(7347)
                    && Metrics.DaysSinceInstall > EndOffset)
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7351);
                }

                if (((int)State & NumericConstants.ReadInt32(7355)) != NumericConstants.ReadInt32(7359)
                    && Metrics.LaunchCount > StartDay)
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7363);
                }

                if (((int)State & NumericConstants.ReadInt32(7367)) != NumericConstants.ReadInt32(7371)
                    && Metrics.RemainingUses > EndDay)
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7375);
                }

                if (((int)State & NumericConstants.ReadInt32(7379)) != NumericConstants.ReadInt32(7383))
                {
                    try
                    {
                        // The handle name is a stored string with EventNameSuffix appended. If the
                        // wait fails, the handle is released and a bit is added. An exception also
                        // releases it, is stored under its key and adds a bit.
                        namedEvent = new NamedWaitHandle(MajorRank, MajorRank, StringTable.ReadString(6308) + EventNameSuffix);
                        if (!namedEvent.WaitOne(NumericConstants.ReadInt32(7387), NumericConstants.ReadInt32(7391) != 0))
                        {
                            ReleaseNamedEvent(NumericConstants.ReadInt32(7395) != 0);
                            ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7399);
                        }
                    }
                    catch (Exception ex)
                    {
                        ReleaseNamedEvent(NumericConstants.ReadInt32(7403) != 0);
                        Errors[(TraceFlags)NumericConstants.ReadInt32(7407)] = ex;
                        ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7411);
                    }
                }

                if (((int)State & NumericConstants.ReadInt32(7415)) != NumericConstants.ReadInt32(7419))
                {
                    try
                    {
                        // The due time is MinorRank times two stored factors. That int product is
                        // cast to uint unchecked, so a negative product becomes a very large due
                        // time.
                        eventTimer = new CallbackTimer(
                            (uint)(MinorRank * NumericConstants.ReadInt32(7423) * NumericConstants.ReadInt32(7427)),
                            (uint)NumericConstants.ReadInt32(7431),
                            OnEventTimer);
                    }
                    catch (Exception ex)
                    {
                        // Calls StopEventTimer before recording the exception, so the failure path
                        // runs the same cleanup whether or not the timer was assigned.
                        StopEventTimer();
                        Errors[(TraceFlags)NumericConstants.ReadInt32(7435)] = ex;
                        ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7439);
                    }
                }

                if (((int)State & NumericConstants.ReadInt32(7443)) != NumericConstants.ReadInt32(7447))
                {
                    try
                    {
                        // Worked example: LevelValue 10 and SessionCount 10 give remaining 0. If 0
                        // is at or below the stored threshold, a bit is added and no secondary
                        // timer is created.
                        int remaining = LevelValue - Metrics.SessionCount;
                        if (remaining <= NumericConstants.ReadInt32(7451))
                        {
                            ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7455);
                        }
                        else
                        {
                            // Salt is used as both due time and period, each multiplied by the
                            // same two-factor pattern before the uint cast.
                            int dueTime = Salt;
                            int period = Salt;
                            secondaryTimer = new CallbackTimer(
                                (uint)(dueTime * NumericConstants.ReadInt32(7459) * NumericConstants.ReadInt32(7463)),
                                (uint)(period * NumericConstants.ReadInt32(7467) * NumericConstants.ReadInt32(7471)),
                                OnSecondaryTimer);
                        }
                    }
                    catch (Exception ex)
                    {
                        StopSecondaryTimer();
                        Errors[(TraceFlags)NumericConstants.ReadInt32(7475)] = ex;
                        ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7479);
                    }
                }

                if (((int)State & NumericConstants.ReadInt32(7483)) != NumericConstants.ReadInt32(7487)
                    && !IsAssemblyValid())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7491);
                }

                if (((int)State & NumericConstants.ReadInt32(7495)) != NumericConstants.ReadInt32(7499)
                    && !IsHostValid())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7503);
                }

                if (((int)State & NumericConstants.ReadInt32(7507)) != NumericConstants.ReadInt32(7511)
                    && !IsEnvironmentValid())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7515);
                }

                if (((int)State & NumericConstants.ReadInt32(7519)) != NumericConstants.ReadInt32(7523)
                    && NativeInterop.IsDebuggerAttached())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7527);
                }

                if (((int)State & NumericConstants.ReadInt32(7531)) != NumericConstants.ReadInt32(7535)
                    && !IsSignatureValid())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7539);
                }

                if (((int)State & NumericConstants.ReadInt32(7543)) != NumericConstants.ReadInt32(7547))
                {
                    // Adds a stored number of hours to BaseDate and compares file times. The bit
                    // is set while now is still before that limit, the opposite direction of the
                    // ExpiresAt test.
                    DateTime limit = BaseDate.AddHours(NumericConstants.ReadDouble(7551));
                    long limitTime = limit.ToFileTime();
                    if (limitTime > DateTime.Now.ToFileTime())
                    {
                        ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7559);
                    }
                }

                if (((int)State & NumericConstants.ReadInt32(7563)) != NumericConstants.ReadInt32(7567)
                    && !IsTimestampRecent())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7571);
                }

                // Unlike the other checks, this one reads ExtendedState, and its bit is set when
                // VerifyIntegrity returns true rather than false.
                if (((int)ExtendedState & NumericConstants.ReadInt32(7575)) != 0 && VerifyIntegrity())
                {
                    ErrorKey |= (TraceFlags)NumericConstants.ReadInt32(7579);
                }

                // Reached only when Verify passed and no exception escaped the checks above.
                Monitor.RecordLaunch();
            }
            catch (Exception ex)
            {
                // Discards every bit set so far and replaces ErrorKey with one stored value,
                // keeping the exception in Errors.
                Errors[(TraceFlags)NumericConstants.ReadInt32(7583)] = ex;
                ErrorKey = (TraceFlags)NumericConstants.ReadInt32(7587);
            }
            return ErrorKey;
        }

        /// <summary>
        /// CheckRuntimeFlag catches its own exceptions. A stored boolean fallback is returned only
        /// if something still escapes, for example from that method's catch block.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool VerifyIntegrity()
        {
            try
            {
                return CheckRuntimeFlag();
            }
            catch
            {
            }
            return NumericConstants.ReadInt32(7663) != 0;
        }

        /// <summary>
        /// Queries a process value by a stored key, masks it and compares it with a stored value.
        /// The match becomes 1 or 0, and that is compared with another stored number. A failed
        /// query records the exception and returns a stored fallback.
        /// </summary>
        private bool CheckRuntimeFlag()
        {
            bool result;
            try
            {
                result = ((ProcessInfo.QueryValue(NumericConstants.ReadInt32(7667)) & NumericConstants.ReadInt32(7671))
                    == NumericConstants.ReadInt32(7675) ? 1 : 0) == NumericConstants.ReadInt32(7679);
            }
            catch (Exception ex)
            {
                Errors[(TraceFlags)NumericConstants.ReadInt32(7683)] = ex;
                result = NumericConstants.ReadInt32(7687) != 0;
            }
            return result;
        }
    }
}
#pragma warning restore
