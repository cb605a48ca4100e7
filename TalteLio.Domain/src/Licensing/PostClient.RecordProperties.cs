/*
 * Exposes a licensing record's numeric limits and boolean flags as short and bool properties.
 * Almost every value is backed by a field, by the shared State bitmask, or by a counter on
 * Metrics, and each comparison bound or bit mask is read from NumericConstants or StringTable by
 * key. Setting a limit stores it and then sets or clears bits in State according to a range test.
 * The bias getters and setters consult State before touching Metrics, and each delta property
 * subtracts a bias from its limit with a floor. Getters, apart from the delta ones, call Verify
 * first; setters of limits and flags require IsInitialized instead; every accessor logs a failure
 * through ErrorReporter and rethrows it.
 */
namespace Licensing
{
    using System;

    internal partial class PostClient
    {
        /// <summary>
        /// Stored in LevelValue; reading it runs Verify, and writing it also updates State, so a
        /// caller that only wants the number still changes the flags.
        /// </summary>
        public short Level2
        {
            get
            {
                try
                {
                    Verify();
                    return LevelValue;
                }
                catch (Exception ex)
                {
                    // The bare throw rethrows the original exception with its stack trace intact,
                    // so logging here does not change what callers catch.
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Setters check IsInitialized rather than calling Verify, so a value can be
                    // written once initialization is done even if the checks in Verify would fail.
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    // The field is written before the State update, so if reading a constant below
                    // throws, LevelValue keeps the new value while State keeps its old bits.
                    LevelValue = value;
                    // Two table bounds define an open interval; a value on either bound or outside
                    // it takes the clearing branch. For example, with bounds 0 and 100, the values
                    // 0 and 100 clear the bits and 50 sets them.
                    if (LevelValue <= NumericConstants.ReadInt32(6639) || LevelValue >= NumericConstants.ReadInt32(6643))
                    {
                        // The AND with a table mask clears only the bits that are zero in that
                        // mask and leaves the rest of State alone.
                        State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6647));
                        return;
                    }

                    // The OR turns on the bits of the mask and never clears any, so values in
                    // range only add bits.
                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6651));
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads or writes Metrics.SessionCount only while the masked State test differs from its
        /// table value; otherwise the getter returns a fixed table value instead.
        /// </summary>
        public short Bias
        {
            get
            {
                try
                {
                    Verify();
                    if (((int)State & NumericConstants.ReadInt32(6655)) != NumericConstants.ReadInt32(6659))
                    {
                        // If SessionCount is a wider integer, the cast keeps only its low 16 bits;
                        // for instance, 70000 becomes 4464.
                        return (short)Metrics.SessionCount;
                    }

                    return (short)NumericConstants.ReadInt32(6663);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    Verify();
                    // When the State test fails, the assignment is dropped without any error, so
                    // callers cannot tell from the setter whether Metrics changed.
                    if (((int)State & NumericConstants.ReadInt32(6667)) != NumericConstants.ReadInt32(6671))
                    {
                        Metrics.SessionCount = value;
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Read-only; it has no field of its own and is recomputed on each read from Level2 and
        /// Bias, which each run Verify.
        /// </summary>
        public short Delta
        {
            get
            {
                short result = default(short);
                try
                {
                    // The subtraction happens in int and the cast truncates in the default
                    // unchecked context; for example, 30000 minus -10000 is 40000, which becomes
                    // -25536.
                    result = (short)(Level2 - Bias);
                    // A result below the table floor is replaced by a separate table value, so
                    // with Level2 30 and Bias 40 the raw -10 never reaches the caller.
                    if (result < NumericConstants.ReadInt32(6675))
                    {
                        result = (short)NumericConstants.ReadInt32(6679);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    // The value logged is whatever result held when the exception was thrown,
                    // which is the default 0 if Level2 or Bias failed first.
                    ErrorReporter.LogSetFailure(ex, this, result);
                    throw;
                }
            }
        }

        /// <summary>
        /// Like the other bool getters here, it compares one masked part of State with a table
        /// value and has no backing field.
        /// </summary>
        public bool IsActive
        {
            get
            {
                try
                {
                    Verify();
                    // The match becomes 1 or 0 and is then compared with a third table value, and
                    // that third value decides whether a match or a mismatch yields true.
                    return ((((int)State & NumericConstants.ReadInt32(6683)) == NumericConstants.ReadInt32(6687)) ? 1 : 0) == NumericConstants.ReadInt32(6691);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Stored in MinimumValue; the write also sets or clears State bits using its own table
        /// bounds and masks.
        /// </summary>
        public short Minimum
        {
            get
            {
                try
                {
                    Verify();
                    return MinimumValue;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    MinimumValue = value;
                    // Bits are set only for values above the lower bound that also differ from one
                    // excluded table value. For example, with a bound of 0 and an excluded value
                    // of 5, a value of 3 sets the bits, while 0 and 5 both clear them.
                    if (MinimumValue > NumericConstants.ReadInt32(6695) && MinimumValue != NumericConstants.ReadInt32(6699))
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6707));
                    }
                    else
                    {
                        State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6703));
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// The result depends only on the State bits chosen by its table mask, whichever setter put
        /// them there.
        /// </summary>
        public bool IsEnabled4
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6711)) == NumericConstants.ReadInt32(6715)) ? 1 : 0) == NumericConstants.ReadInt32(6719);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// The property is backed by EndOffset, and Spare reads it as the limit from which Reserve
        /// is subtracted.
        /// </summary>
        public short Maximum
        {
            get
            {
                try
                {
                    Verify();
                    return EndOffset;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    EndOffset = value;
                    // This uses the same rule as Minimum: the value must exceed the lower bound
                    // and must not equal the excluded value, and each constant is read under its
                    // own key.
                    if (EndOffset > NumericConstants.ReadInt32(6723) && EndOffset != NumericConstants.ReadInt32(6727))
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6735));
                    }
                    else
                    {
                        State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6731));
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads or writes Metrics.DaysSinceInstall only while the masked State test differs from
        /// its table value, and otherwise it falls back to a table value.
        /// </summary>
        public short Reserve
        {
            get
            {
                try
                {
                    Verify();
                    // The mask and comparison value are read again on every access, so the outcome
                    // follows whatever bits the flag setters last wrote.
                    if (((int)State & NumericConstants.ReadInt32(6739)) != NumericConstants.ReadInt32(6743))
                    {
                        return (short)Metrics.DaysSinceInstall;
                    }

                    return (short)NumericConstants.ReadInt32(6747);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    Verify();
                    // A rejected write leaves DaysSinceInstall unchanged and raises no error.
                    if (((int)State & NumericConstants.ReadInt32(6751)) != NumericConstants.ReadInt32(6755))
                    {
                        Metrics.DaysSinceInstall = value;
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Read-only remaining room, computed as Maximum minus Reserve with the same short
        /// truncation and floor replacement as Delta.
        /// </summary>
        public short Spare
        {
            get
            {
                short result = default(short);
                try
                {
                    // Both operands run Verify on their own, so a failed check in either one ends
                    // up in the catch below.
                    result = (short)(Maximum - Reserve);
                    if (result < NumericConstants.ReadInt32(6759))
                    {
                        result = (short)NumericConstants.ReadInt32(6763);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, result);
                    throw;
                }
            }
        }

        /// <summary>
        /// This is a pure State test with no setter, so it can only change through setters that
        /// write the same bits.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6767)) == NumericConstants.ReadInt32(6771)) ? 1 : 0) == NumericConstants.ReadInt32(6775);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// The property is backed by StartDay, and StepDelta reads it as the limit from which
        /// StepBias is subtracted.
        /// </summary>
        public short Step
        {
            get
            {
                try
                {
                    Verify();
                    return StartDay;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    StartDay = value;
                    // This inverts the rule used for Minimum. Values at or below the lower bound,
                    // or equal to the excluded value, clear the bits and return early; all other
                    // values set them.
                    if (StartDay <= NumericConstants.ReadInt32(6779) || StartDay == NumericConstants.ReadInt32(6783))
                    {
                        State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6787));
                        return;
                    }

                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6791));
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads or writes Metrics.LaunchCount behind the same kind of State gate used by Bias and
        /// Reserve.
        /// </summary>
        public short StepBias
        {
            get
            {
                try
                {
                    Verify();
                    if (((int)State & NumericConstants.ReadInt32(6795)) != NumericConstants.ReadInt32(6799))
                    {
                        // Any truncation from the short cast happens before StepDelta subtracts
                        // the value, so a wrapped count feeds directly into that difference.
                        return (short)Metrics.LaunchCount;
                    }

                    return (short)NumericConstants.ReadInt32(6803);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    Verify();
                    if (((int)State & NumericConstants.ReadInt32(6807)) != NumericConstants.ReadInt32(6811))
                    {
                        Metrics.LaunchCount = value;
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Computed as Step minus StepBias, with values below a table floor replaced by another
        /// table value. For example, a Step of 10 and a StepBias of 4 give 6, provided 6 is not
        /// below the floor.
        /// </summary>
        public short StepDelta
        {
            get
            {
                short result = default(short);
                try
                {
                    // Step and StepBias each run Verify, so one read of StepDelta verifies twice.
                    result = (short)(Step - StepBias);
                    if (result < NumericConstants.ReadInt32(6815))
                    {
                        result = (short)NumericConstants.ReadInt32(6819);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, result);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads a State bit pattern that the Step setter or the flag setters below may change,
        /// depending on the table masks.
        /// </summary>
        public bool IsReady
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6823)) == NumericConstants.ReadInt32(6827)) ? 1 : 0) == NumericConstants.ReadInt32(6831);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// The property is backed by EndDay, and the setter uses the same clearing and setting rule
        /// as Step, with its own table constants.
        /// </summary>
        public short Scale
        {
            get
            {
                try
                {
                    Verify();
                    return EndDay;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    EndDay = value;
                    // A value equal to the excluded table value clears the bits even when it lies
                    // above the lower bound.
                    if (EndDay <= NumericConstants.ReadInt32(6835) || EndDay == NumericConstants.ReadInt32(6839))
                    {
                        State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6843));
                        return;
                    }

                    State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6847));
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Reads or writes Metrics.RemainingUses only when the masked State test differs from its
        /// table value.
        /// </summary>
        public short ScaleBias
        {
            get
            {
                try
                {
                    Verify();
                    // When the gate is closed, ScaleDelta subtracts the fixed table value rather
                    // than RemainingUses.
                    if (((int)State & NumericConstants.ReadInt32(6851)) != NumericConstants.ReadInt32(6855))
                    {
                        return (short)Metrics.RemainingUses;
                    }

                    return (short)NumericConstants.ReadInt32(6859);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    Verify();
                    if (((int)State & NumericConstants.ReadInt32(6863)) != NumericConstants.ReadInt32(6867))
                    {
                        // A value written here is only visible through this getter while the same
                        // State test still passes.
                        Metrics.RemainingUses = value;
                    }
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Computed as Scale minus ScaleBias; a difference below the table floor is replaced by a
        /// table value rather than being returned as a negative number.
        /// </summary>
        public short ScaleDelta
        {
            get
            {
                short result = default(short);
                try
                {
                    // Scale and ScaleBias can each read State at a different moment, so concurrent
                    // flag writes could pair values from different states.
                    result = (short)(Scale - ScaleBias);
                    if (result < NumericConstants.ReadInt32(6871))
                    {
                        result = (short)NumericConstants.ReadInt32(6875);
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, result);
                    throw;
                }
            }
        }

        /// <summary>
        /// Read-only, with the same masked comparison pattern as IsActive and its own set of table
        /// keys.
        /// </summary>
        public bool IsHidden
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6879)) == NumericConstants.ReadInt32(6883)) ? 1 : 0) == NumericConstants.ReadInt32(6887);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike the read-only flags, this one has a setter that writes State directly, and its
        /// getter uses a separate table mask.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6891)) == NumericConstants.ReadInt32(6895)) ? 1 : 0) == NumericConstants.ReadInt32(6899);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    // True ORs in a table mask and false ANDs with another one, and the getter
                    // reads yet another mask, so a write followed by a read only round-trips if
                    // those table values agree.
                    if (value)
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6903));
                        return;
                    }

                    // Clearing touches only the bits that are zero in the mask, so other flags
                    // sharing State are preserved.
                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6907));
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Like IsSelected, the setter needs IsInitialized, while the getter needs Verify to pass.
        /// </summary>
        public bool IsChecked
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6911)) == NumericConstants.ReadInt32(6915)) ? 1 : 0) == NumericConstants.ReadInt32(6919);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    if (value)
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6923));
                        return;
                    }

                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6927));
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// It follows the same set-or-clear pattern as IsSelected, with independent table keys for
        /// the getter test, the set mask and the clear mask.
        /// </summary>
        public bool IsEnabled3
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6931)) == NumericConstants.ReadInt32(6935)) ? 1 : 0) == NumericConstants.ReadInt32(6939);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    if (value)
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6943));
                        return;
                    }

                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6947));
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Writing true or false changes State immediately and performs no range test. Any bias
        /// gate that tests these bits then changes what Bias, Reserve, StepBias or ScaleBias
        /// return.
        /// </summary>
        public bool IsPinned
        {
            get
            {
                try
                {
                    Verify();
                    return ((((int)State & NumericConstants.ReadInt32(6951)) == NumericConstants.ReadInt32(6955)) ? 1 : 0) == NumericConstants.ReadInt32(6959);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!IsInitialized)
                    {
                        throw new InvalidOperationException(StringTable.ReadString(5515));
                    }

                    if (value)
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(6963));
                        return;
                    }

                    State = (AccessFlags)((int)State & NumericConstants.ReadInt32(6967));
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }
    }
}
