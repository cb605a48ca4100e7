/*
 * Keeps per-installation usage data (an install date, a last-use date and three counters) in a
 * binary record held by a PostClient, loading it lazily and writing it back after each change.
 * Getters and setters call EnsureLoaded, which runs Load until the loaded flag is set. Load reads
 * the record through ReadAltKeyValue, then decodes it with Deserialize or writes a fresh one with
 * Save, and overrides the counters when IsActivated holds. RecordLaunch and ConsumeGracePeriod
 * adjust the counters and two in-memory flags, and IsActivated caches a status derived from
 * HasClockRollback. Most members log failures through ErrorReporter and rethrow them with throw;,
 * which keeps the original stack trace.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Licensing
{
    class UsageTracker
    {
        /// <summary>
        /// Never assigned, so it holds default(DateTime), which is DateTime.MinValue; it serves as
        /// the "no date" value for lastUseDate and for installDate once activated.
        /// </summary>
        private static DateTime emptyDate;
        private DateTime installDate;
        private DateTime lastUseDate;
        private int launchCount;
        private int remainingUses;
        private int sessionCount;
        /// <summary>
        /// Every Save and Load goes through this client, so it must be set before any counter is
        /// read or written.
        /// </summary>
        internal PostClient Store;
        /// <summary>The record the counters are stored through; another name for Store.</summary>
        internal PostClient Owner { get { return Store; } set { Store = value; } }
        /// <summary>
        /// Gates lazy loading: while false, the next EnsureLoaded call runs Load again.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Neither this flag nor IsBonusActive is part of the serialized record; they exist only in
        /// memory and are lost when the object is discarded.
        /// </summary>
        internal bool IsGracePeriod;
        internal bool IsBonusActive;
        /// <summary>
        /// Not serialized either; IsActivated replaces one particular value with a computed status
        /// and keeps the result here.
        /// </summary>
        internal int LicenseStatus;
        #region Constructors

        /// <summary>
        /// Nothing is read from the store here, so the fields hold these initial values until the
        /// first property access triggers Load.
        /// </summary>
        public UsageTracker(PostClient Store)
        {
            installDate = DateTime.Now;
            lastUseDate = emptyDate;
            launchCount = NumericConstants.ReadInt32(11880);
            remainingUses = NumericConstants.ReadInt32(11884);
            sessionCount = NumericConstants.ReadInt32(11888);
            isLoaded = (NumericConstants.ReadInt32(11892) != 0);
            IsGracePeriod = (NumericConstants.ReadInt32(11896) != 0);
            IsBonusActive = (NumericConstants.ReadInt32(11900) != 0);
            this.Store = Store;
            LicenseStatus = NumericConstants.ReadInt32(11904);
        }
        #endregion

        private void EnsureLoaded()
        {
            try
            {
                // The empty statement makes an already loaded tracker do nothing.
                if (isLoaded) ;
                else
                {
                    Load();
                    isLoaded = NumericConstants.ReadInt32(11696) != 0;
                }
            }
            catch (Exception ex)
            {
                // A failure here is logged once by this method and again by the property that
                // called it.
                ErrorReporter.LogGetFailure(ex, this);
                throw;
            }
        }
        #region Public Properties

        internal DateTime InstallDate
        {
            get
            {
                try
                {
                    EnsureLoaded();
                    return installDate;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }
    
        internal DateTime LastUseDate
        {
            get
            {
                try
                {
                    EnsureLoaded();
                    return lastUseDate;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }
    
        internal int LaunchCount
        {
            get
            {
                try
                {
                    EnsureLoaded();
                    return launchCount;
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
                    // Loading must happen before the assignment; otherwise a later lazy Load would
                    // overwrite the new value with the stored one.
                    EnsureLoaded();
                    launchCount = value;
                    // The record is rewritten on every set, and Save's result is discarded.
                    var x = Save();
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }
    
        internal int RemainingUses
        {
            get
            {
                try
                {
                    EnsureLoaded();
                    return remainingUses;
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
                    EnsureLoaded();
                    remainingUses = value;
                    var x = Save();
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }
    
        internal int DaysSinceInstall
        {
            get
            {
                var diff = default(TimeSpan);
                int days = default(int);
                var today = default(DateTime);
                try
                {
                    EnsureLoaded();
                    today = DateTime.Now;
                    // Only calendar dates are compared: installed at 23:00 yesterday and read at
                    // 01:00 today gives diff.Days of 1, although only two hours have passed.
                    today = today.Date;
                    var start = InstallDate;
                    start = start.Date;
                    diff = today - start;
                    // Differences outside the accepted range, for example from an install date
                    // after today, return the fallback value below rather than the raw difference.
                    if ((diff.Days >= NumericConstants.ReadInt32(11704))
                        && (diff.Days <= NumericConstants.ReadInt32(11708)))
                    {
                        days = diff.Days + NumericConstants.ReadInt32(11716);
                    }
                    else
                    {
                        days = NumericConstants.ReadInt32(11712);
                    }
                    return days;
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogFailure(ex, this, diff, days, today);
                    throw;
                }
            }
            set
            {
                var now = default(DateTime);
                try
                {
                    EnsureLoaded();
                    now = DateTime.Now;
                    // Setting 3 moves installDate to exactly three days before now, keeping the
                    // current time of day, and persists it.
                    installDate = now.AddDays(-value);
                    var x = Save();
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogBlockCopyFailure(ex, this, value, now);
                    throw;
                }
            }
        }
    
        internal int SessionCount
        {
            get
            {
                try
                {
                    EnsureLoaded();
                    return sessionCount;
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
                    EnsureLoaded();
                    sessionCount = value;
                    var x = Save();
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogSetFailure(ex, this, value);
                    throw;
                }
            }
        }
        #endregion
    
        #region Public Methods
    
        public void Reset()
        {
            try
            {
                // Reset skips EnsureLoaded, so if nothing was loaded yet, a later getter still
                // runs Load, which reads back the record saved here.
                installDate = DateTime.Now;
                lastUseDate = emptyDate;
                launchCount = NumericConstants.ReadInt32(11720);
                remainingUses = NumericConstants.ReadInt32(11724);
                sessionCount = NumericConstants.ReadInt32(11728);
                var x = Save();
            }
            catch (Exception ex)
            {
                ErrorReporter.LogGetFailure(ex, this);
                throw;
            }
        }
        #endregion


        #region Internal Methods
        internal virtual bool Save()
        {
            byte[] data = default(byte[]);
            try
            {
                data = Serialize();
                // Serialize either returns a buffer or throws, so this check only skips the write
                // for a null buffer.
                if (data != null)
                    Store.WriteAltKeyValue(data);
                // The result is a constant and does not report whether the write succeeded.
                return (NumericConstants.ReadInt32(11732) != 0);
            }
            catch (Exception ex)
            {
                ErrorReporter.LogSetFailure(ex, this, data);
                throw;
            }
        }
        internal virtual void Load()
        {
            byte[] storedData = default(byte[]);
            try
            {
                // The flag is assigned before the read because IsActivated, checked below, can
                // reach HasClockRollback and EnsureLoaded again while Load is still running.
                isLoaded = (NumericConstants.ReadInt32(11736) != 0);
                storedData = Store.ReadAltKeyValue();
                // A missing or too short record is not decoded; the current in-memory fields,
                // normally the constructor values, are saved as a new record instead.
                if ((storedData != null)
                    && (storedData.Length >= NumericConstants.ReadInt32(11740)))
                {
                    Deserialize(storedData);
                }
                else
                {
                    var x = Save();
                }
                // For an activated license, the stored counters and install date are replaced in
                // memory after decoding, and this replacement is not saved here.
                if (IsActivated)
                {
                    remainingUses = NumericConstants.ReadInt32(11744);
                    launchCount = NumericConstants.ReadInt32(11748);
                    sessionCount = NumericConstants.ReadInt32(11752);
                    installDate = emptyDate;
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.LogSetFailure(ex, this, storedData);
                throw;
            }
        }
        /// <summary>
        /// Undoes what RecordLaunch marked: each active flag is cleared and its counter is reduced,
        /// and then the record is saved even if neither flag was set. It does not call
        /// EnsureLoaded, so it works on whatever the fields hold.
        /// </summary>
        internal void ConsumeGracePeriod()
        {
            try
            {
                if (IsGracePeriod)
                {
                    IsGracePeriod = NumericConstants.ReadInt32(11756) != 0;
                    launchCount -= NumericConstants.ReadInt32(11760);
                    // The last-use date is recomputed from the install date, not from the current
                    // time.
                    lastUseDate = installDate.AddDays(NumericConstants.ReadDouble(11764));
                }
                if (IsBonusActive)
                {
                    IsBonusActive = NumericConstants.ReadInt32(11768) != 0;
                    remainingUses -= NumericConstants.ReadInt32(11772);
                }
                var x = Save();
            }
            catch (Exception ex)
            {
                ErrorReporter.LogGetFailure(ex, this);
                throw;
            }
        }
        /// <summary>
        /// Counts a launch only for a tracker that is not activated. It tops up remainingUses when
        /// it falls below a threshold, raises launchCount at most once per calendar day, sets the
        /// matching flags so ConsumeGracePeriod can reverse them, and saves.
        /// </summary>
        internal void RecordLaunch()
        {
            var today = default(DateTime);
            try
            {
                if (!IsActivated)
                {
                    today = DateTime.Now;
                    if (remainingUses < NumericConstants.ReadInt32(11776))
                    {
                        remainingUses += NumericConstants.ReadInt32(11780);
                        IsBonusActive = NumericConstants.ReadInt32(11784) != 0;
                    }
                    // Because lastUseDate becomes today inside this branch, a second launch on the
                    // same date skips the launchCount increment.
                    if (today.Date != lastUseDate.Date)
                    {
                        if (launchCount < NumericConstants.ReadInt32(11788))
                        {
                            IsGracePeriod = NumericConstants.ReadInt32(11792) != 0;
                            launchCount += NumericConstants.ReadInt32(11796);
                        }
                        lastUseDate = today;
                    }
                    var x = Save();
                }
            }
            catch (Exception ex)
            {
                ErrorReporter.LogSetFailure(ex, this, today);
                throw;
            }
        }
        /// <summary>
        /// The clock check runs only while LicenseStatus holds the sentinel value; after that the
        /// cached status answers every call without touching the store.
        /// </summary>
        internal bool IsActivated
        {
            get
            {
                try
                {
                    if (LicenseStatus == NumericConstants.ReadInt32(11800))
                        LicenseStatus = HasClockRollback()
                            ? NumericConstants.ReadInt32(11808)
                            : NumericConstants.ReadInt32(11804);
                    return LicenseStatus == NumericConstants.ReadInt32(11812);
                }
                catch (Exception ex)
                {
                    ErrorReporter.LogGetFailure(ex, this);
                    throw;
                }
            }
        }
        /// <summary>
        /// It first ensures the record is loaded, then returns one constant when the store is
        /// unavailable and another when either stored date is later than the current clock.
        /// </summary>
        internal bool HasClockRollback()
        {
            DateTime today = default(DateTime);
            try
            {
                EnsureLoaded();
                if (!Store.IsAvailable)
                    return (NumericConstants.ReadInt32(11816) != 0);
                today = DateTime.Now;
                // A stored date ahead of DateTime.Now means the clock now reads earlier than a
                // time already recorded.
                if ((installDate > today)
                    || (lastUseDate > today))
                    return (NumericConstants.ReadInt32(11820) != 0);
                return (NumericConstants.ReadInt32(11824) != 0);
            }
            catch (Exception ex)
            {
                ErrorReporter.LogSetFailure(ex, this, today);
                throw;
            }
        }
        #endregion
    
        #region Private Methods
    
        /// <summary>
        /// Writes fields into a buffer of fixed length at offsets advanced after each field: two
        /// 8-byte file times, then launchCount, remainingUses and sessionCount as 4-byte integers
        /// in the platform's byte order. Deserialize must use the same order and offsets.
        /// </summary>
        private byte[] Serialize()
        {
            byte[] data = default(byte[]);
            int pos = default(int);
            byte[] tempData = default(byte[]);
            try
            {
                data = new byte[NumericConstants.ReadInt32(11828)];
                pos = NumericConstants.ReadInt32(11832);
                // ToFileTime converts the local time to UTC file time, so the stored value does
                // not depend on the time zone the record is read in.
                tempData = BitConverter.GetBytes(installDate.ToFileTime());
                tempData.CopyTo(data, pos);
                pos += NumericConstants.ReadInt32(11836);
                tempData = BitConverter.GetBytes(lastUseDate.ToFileTime());
                tempData.CopyTo(data, pos);
                pos += NumericConstants.ReadInt32(11840);
                // BitConverter.GetBytes on an int yields 4 bytes, half the width of each date
                // field.
                tempData = BitConverter.GetBytes(launchCount);
                tempData.CopyTo(data, pos);
                pos += NumericConstants.ReadInt32(11844);
                tempData = BitConverter.GetBytes(remainingUses);
                tempData.CopyTo(data, pos);
                pos += NumericConstants.ReadInt32(11848);
                tempData = BitConverter.GetBytes(sessionCount);
                tempData.CopyTo(data, pos);
                pos += NumericConstants.ReadInt32(11852);

                return data;
            }
            catch (Exception ex)
            {
                ErrorReporter.LogFailure(ex, this, data, pos, tempData);
                throw;
            }
        }
    
        /// <summary>
        /// Reads the fields back in the order Serialize wrote them; Load calls it only after
        /// checking the record length, so these reads stay within the buffer.
        /// </summary>
        private void Deserialize(byte[] embeddedData)
        {
            int pos = default(int);
            long num = default(long);
            try
            {
                pos = NumericConstants.ReadInt32(11856);
                num = BitConverter.ToInt64(embeddedData, pos);
                // FromFileTime turns the stored UTC file time back into local time, matching the
                // DateTime.Now values that the other members compare it with.
                installDate = DateTime.FromFileTime(num);
                pos += NumericConstants.ReadInt32(11860);
                num = BitConverter.ToInt64(embeddedData, pos);
                lastUseDate = DateTime.FromFileTime(num);
                pos += NumericConstants.ReadInt32(11864);
                launchCount = BitConverter.ToInt32(embeddedData, pos);
                pos += NumericConstants.ReadInt32(11868);
                remainingUses = BitConverter.ToInt32(embeddedData, pos);
                pos += NumericConstants.ReadInt32(11872);
                sessionCount = BitConverter.ToInt32(embeddedData, pos);
                pos += NumericConstants.ReadInt32(11876);
            }
            catch (Exception ex)
            {
                ErrorReporter.LogFailure(ex, this, embeddedData, pos, num);
                throw;
            }
        }

        #endregion
    }

}
