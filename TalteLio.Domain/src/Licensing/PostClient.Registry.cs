/*
 * Stores license data in the Windows registry for PostClient and checks registration state with a
 * remote service. Registry access tries a key under ClassesRoot first and falls back to a matching
 * key under CurrentUser. Each attempt swallows its own exceptions, so a missing or denied hive
 * just moves on to the next. Remote checks build parallel name and value arrays, send them through
 * Post, pass the reply through DecodeResponse and parse it, recording failures in Errors.
 * Registration and enablement live as bits in State: the getters call Verify first, and the
 * setters require IsInitialized.
 */
using System;
using Microsoft.Win32;

namespace Licensing
{
	internal partial class PostClient
	{
		/// <summary>
		/// Probes with CreateSubKey, which opens the key or creates it. There are three outcomes,
		/// each read from a constant: ClassesRoot succeeded, only CurrentUser succeeded, or both
		/// returned null or threw.
		/// </summary>
		public virtual bool KeyExists(string keyName)
        {
            try
            {
                // UnregisterKey and OpenStoreKey use the same prefix with ClassesRoot, so all
                // three address the same key path.
                RegistryKey classesKey = Registry.ClassesRoot.CreateSubKey(StringTable.ReadString(8820) + keyName);
                if (classesKey != default(RegistryKey))
                {
                    // Only presence matters here, so the handle is closed at once rather than
                    // returned.
                    classesKey.Close();
                    return NumericConstants.ReadInt32(10971) != 0;
                }
            }
            catch { }
            // Reached only when the ClassesRoot probe returned null or threw, for example when
            // writing there is denied.
            try
            {
                RegistryKey userKey = Registry.CurrentUser.CreateSubKey(StringTable.ReadString(8833) + keyName);
                if (userKey != default(RegistryKey))
                {
                    userKey.Close();
                    return NumericConstants.ReadInt32(10975) != 0;
                }
            }
            catch { }
            return NumericConstants.ReadInt32(10979) != 0;
        }

        /// <summary>
        /// ResetRegistration runs before the cached key is removed. An exception from either step
        /// skips the rest and yields the fixed fallback result.
        /// </summary>
        public bool Unregister()
        {
            try
            {
                ResetRegistration();
                return UnregisterKey(CachedKey);
            }
            catch { }
            return NumericConstants.ReadInt32(10983) != 0;
        }

		/// <summary>
		/// Both deletions are attempted independently. Each flag starts from a constant and is
		/// reassigned only if its DeleteSubKey call returns without throwing, so one hive failing
		/// never stops the other from being cleaned.
		/// </summary>
		public virtual bool UnregisterKey(string keyName)
        {
            bool classesDeleted = NumericConstants.ReadInt32(10987) != 0;
            bool userDeleted = NumericConstants.ReadInt32(10991) != 0;
            try
            {
                // The second argument is throwOnMissingSubKey, so whether an absent key counts as
                // a failure depends on that constant.
                Registry.ClassesRoot.DeleteSubKey(StringTable.ReadString(8820) + keyName, NumericConstants.ReadInt32(10995) != 0);
                classesDeleted = NumericConstants.ReadInt32(10999) != 0;
            }
            catch { }
            try
            {
                Registry.CurrentUser.DeleteSubKey(StringTable.ReadString(8833) + keyName, NumericConstants.ReadInt32(11003) != 0);
                userDeleted = NumericConstants.ReadInt32(11007) != 0;
            }
            catch { }
            // When the ClassesRoot flag is false, the CurrentUser flag decides the result. For
            // example, a ClassesRoot failure with a CurrentUser success returns true.
            if (!classesDeleted)
            {
                return userDeleted;
            }
            return NumericConstants.ReadInt32(11011) != 0;
        }

		/// <summary>
		/// Reports failure by returning the caught exception instead of throwing it, and null when
		/// Post completes. The server's reply is ignored.
		/// </summary>
		public Exception RunRegistrationCommand()
        {
            Exception result = null;
            try
            {
                // Names and values are separate arrays that Post pairs by index, so each value
                // must sit at the same index as its field name.
                string[] fieldNames = new string[NumericConstants.ReadInt32(11015)];
                fieldNames[NumericConstants.ReadInt32(11019)] = StringTable.ReadString(7379);
                string[] names = fieldNames;
                string[] fieldValues = new string[NumericConstants.ReadInt32(11023)];
                fieldValues[NumericConstants.ReadInt32(11027)] = Notes;
                string[] values = fieldValues;
                Post(StringTable.ReadString(8880), names, values);
            }
            catch (Exception ex)
            {
                result = ex;
            }
            return result;
        }

		/// <summary>
		/// Sends the formatted event name, the Base64 identity data and Notes, then reads the
		/// decoded reply as a boolean. An empty reply, an empty decoded reply or any exception
		/// falls through to the constant fallback at the end.
		/// </summary>
		public bool VerifyPrimaryKey()
        {
            try
            {
                string[] fieldNames = new string[NumericConstants.ReadInt32(11031)];
                fieldNames[NumericConstants.ReadInt32(11035)] = StringTable.ReadString(7321);
                fieldNames[NumericConstants.ReadInt32(11039)] = StringTable.ReadString(7344);
                fieldNames[NumericConstants.ReadInt32(11043)] = StringTable.ReadString(7379);
                string[] names = fieldNames;
                string[] fieldValues = new string[NumericConstants.ReadInt32(11047)];
                fieldValues[NumericConstants.ReadInt32(11051)] = FormatEventName(EventNameSuffix);
                // If GetIdentityData returns null, Convert.ToBase64String throws
                // ArgumentNullException, which lands in the catch below.
                fieldValues[NumericConstants.ReadInt32(11055)] = System.Convert.ToBase64String(GetIdentityData());
                fieldValues[NumericConstants.ReadInt32(11059)] = Notes;
                string[] values = fieldValues;
                string response = Post(StringTable.ReadString(8917), names, values);
                if (!StringUtilities.IsNullOrEmpty(response))
                {
                    response = DecodeResponse(response);
                    if (!StringUtilities.IsNullOrEmpty(response))
                    {
                        // bool.Parse accepts only "True" or "False", ignoring case and surrounding
                        // whitespace. Any other decoded text throws FormatException, which is
                        // stored in Errors.
                        bool result = bool.Parse(response);
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                // Assigning through the indexer replaces any earlier exception stored under the
                // same flag, so only the latest failure per check is kept.
                Errors[(TraceFlags)NumericConstants.ReadInt32(11063)] = e;
            }
            return NumericConstants.ReadInt32(11067) != 0;
        }

        /// <summary>
        /// Identical to VerifyPrimaryKey except for the endpoint string and its own Errors slot, so
        /// the two checks record failures separately.
        /// </summary>
        public bool VerifySecondaryKey()
        {
            try
            {
                string[] fieldNames = new string[NumericConstants.ReadInt32(11071)];
                fieldNames[NumericConstants.ReadInt32(11075)] = StringTable.ReadString(7321);
                fieldNames[NumericConstants.ReadInt32(11079)] = StringTable.ReadString(7344);
                fieldNames[NumericConstants.ReadInt32(11083)] = StringTable.ReadString(7379);
                string[] names = fieldNames;
                string[] fieldValues = new string[NumericConstants.ReadInt32(11087)];
                fieldValues[NumericConstants.ReadInt32(11091)] = FormatEventName(EventNameSuffix);
                fieldValues[NumericConstants.ReadInt32(11095)] = System.Convert.ToBase64String(GetIdentityData());
                fieldValues[NumericConstants.ReadInt32(11099)] = Notes;
                string[] values = fieldValues;
                string response = Post(StringTable.ReadString(8944), names, values);
                if (!StringUtilities.IsNullOrEmpty(response))
                {
                    response = DecodeResponse(response);
                    if (!StringUtilities.IsNullOrEmpty(response))
                    {
                        bool result = bool.Parse(response);
                        return result;
                    }
                }
            }
            catch (Exception e)
            {
                Errors[(TraceFlags)NumericConstants.ReadInt32(11103)] = e;
            }
            return NumericConstants.ReadInt32(11107) != 0;
        }

		/// <summary>
		/// Asks the server for a FILETIME value, converts it to local time and compares it with the
		/// local clock. The check passes only when the gap in either direction is within the hour
		/// threshold.
		/// </summary>
		private bool IsTimestampRecent()
        {
            try
            {
                string[] fieldNames = new string[NumericConstants.ReadInt32(11111)];
                fieldNames[NumericConstants.ReadInt32(11115)] = StringTable.ReadString(7379);
                string[] names = fieldNames;
                string[] fieldValues = new string[NumericConstants.ReadInt32(11119)];
                fieldValues[NumericConstants.ReadInt32(11123)] = Notes;
                string[] values = fieldValues;
                string response = Post(StringTable.ReadString(8973), names, values);
                if (!StringUtilities.IsNullOrEmpty(response))
                {
                    response = DecodeResponse(response);
                    if (!StringUtilities.IsNullOrEmpty(response))
                    {
                        // A non-numeric reply makes long.Parse throw. A negative or out-of-range
                        // value makes DateTime.FromFileTime throw ArgumentOutOfRangeException.
                        // Both are caught and recorded.
                        long l = long.Parse(response);
                        DateTime approveTime = DateTime.FromFileTime(l);
                        TimeSpan diffTime = approveTime - DateTime.Now;
                        // A reply 90 minutes behind the local clock gives TotalHours of -1.5,
                        // which Math.Abs turns into 1.5 before the comparison, so early and late
                        // replies are treated alike.
                        if (Math.Abs(diffTime.TotalHours) <= NumericConstants.ReadDouble(11127))
                        {
                            return NumericConstants.ReadInt32(11135) != 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Errors[(TraceFlags)NumericConstants.ReadInt32(11139)] = e;
            }
            return NumericConstants.ReadInt32(11143) != 0;
        }

        /// <summary>
        /// The setter turns null into an empty string, so Notes sent in request bodies is never
        /// null after a value is assigned here.
        /// </summary>
        public string ValueName
        {
            get
            {
                return Notes;
            }
            set
            {
                Notes = value;
                if (Notes == null)
                {
                    Notes = string.Empty;
                }
            }
        }

        /// <summary>
        /// Reads the key's default, unnamed value. The result is null when no key could be opened
        /// or the stored value is not binary, for example a string.
        /// </summary>
        protected internal virtual byte[] ReadKeyValue()
        {
            using (RegistryKey key = OpenStoreKey(NumericConstants.ReadInt32(11147) != 0))
            {
                if (key != default(RegistryKey))
                {
                    object value = key.GetValue(null);
                    byte[] result = value as byte[];
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Stores the data as the default value of the key, as a binary value for a byte array. If
        /// no key can be opened, nothing is written and no error is raised. A null data argument
        /// makes SetValue throw, and that is not caught here.
        /// </summary>
        protected internal virtual void WriteKeyValue(byte[] data)
        {
            using (RegistryKey key = OpenStoreKey(NumericConstants.ReadInt32(11151) != 0))
            {
                if (key != default(RegistryKey))
                {
                    key.SetValue(null, data);
                }
            }
        }

        /// <summary>
        /// Builds the subkey name from EventNameSuffix plus a fixed suffix through GuidToRegString.
        /// The create flag chooses between CreateSubKey and OpenSubKey, and the writable argument
        /// of OpenSubKey comes from a constant. Callers own the returned key and must dispose it;
        /// ReadKeyValue and WriteKeyValue do so with using.
        /// </summary>
        private RegistryKey OpenStoreKey(bool create)
        {
            string keyName = StringUtilities.GuidToRegString(EventNameSuffix + StringTable.ReadString(9000));
            RegistryKey storeKey = null;
            try
            {
                if (create)
                {
                    storeKey = Registry.ClassesRoot.CreateSubKey(StringTable.ReadString(8820) + keyName + StringTable.ReadString(8126));
                }
                else
                {
                    storeKey = Registry.ClassesRoot.OpenSubKey(StringTable.ReadString(8820) + keyName + StringTable.ReadString(8126), NumericConstants.ReadInt32(11155) != 0);
                }
            }
            catch
            {
            }
            // OpenSubKey returns null for a missing key without throwing, so this one check covers
            // both the missing and the failed ClassesRoot cases before trying CurrentUser.
            if (storeKey == default(RegistryKey))
            {
                try
                {
                    if (create)
                    {
                        storeKey = Registry.CurrentUser.CreateSubKey(StringTable.ReadString(8833) + keyName + StringTable.ReadString(8126));
                    }
                    else
                    {
                        storeKey = Registry.CurrentUser.OpenSubKey(StringTable.ReadString(8833) + keyName + StringTable.ReadString(8126), NumericConstants.ReadInt32(11159) != 0);
                    }
                }
                catch
                {
                }
            }
            return storeKey;
        }

        /// <summary>
        /// Mirrors ReadKeyValue but goes through OpenAltStoreKey, so it reads a different subkey.
        /// </summary>
        protected internal virtual byte[] ReadAltKeyValue()
        {
            using (RegistryKey key = OpenAltStoreKey(NumericConstants.ReadInt32(11163) != 0))
            {
                if (key != default(RegistryKey))
                {
                    object value = key.GetValue(null);
                    byte[] result = value as byte[];
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Mirrors WriteKeyValue against the alternate subkey, with the same silent no-op when no
        /// key opens.
        /// </summary>
        protected internal virtual void WriteAltKeyValue(byte[] data)
        {
            using (RegistryKey key = OpenAltStoreKey(NumericConstants.ReadInt32(11167) != 0))
            {
                if (key != default(RegistryKey))
                {
                    key.SetValue(null, data);
                }
            }
        }

        /// <summary>
        /// Same hive order and fallback as OpenStoreKey, but the name comes from EventNameSuffix
        /// alone, without the extra suffix, so the two stores never share a key.
        /// </summary>
        private RegistryKey OpenAltStoreKey(bool create)
        {
            string keyName = StringUtilities.GuidToRegString(EventNameSuffix);
            RegistryKey storeKey = null;
            try
            {
                if (create)
                {
                    storeKey = Registry.ClassesRoot.CreateSubKey(StringTable.ReadString(8820) + keyName + StringTable.ReadString(8126));
                }
                else
                {
                    storeKey = Registry.ClassesRoot.OpenSubKey(StringTable.ReadString(8820) + keyName + StringTable.ReadString(8126), NumericConstants.ReadInt32(11171) != 0);
                }
            }
            catch
            {
            }
            if (storeKey == default(RegistryKey))
            {
                try
                {
                    if (create)
                    {
                        storeKey = Registry.CurrentUser.CreateSubKey(StringTable.ReadString(8833) + keyName + StringTable.ReadString(8126));
                    }
                    else
                    {
                        storeKey = Registry.CurrentUser.OpenSubKey(StringTable.ReadString(8833) + keyName + StringTable.ReadString(8126), NumericConstants.ReadInt32(11175) != 0);
                    }
                }
                catch
                {
                }
            }
            return storeKey;
        }

        /// <summary>
        /// The getter runs Verify before returning Signature2. The setter requires IsInitialized
        /// and throws InvalidOperationException otherwise.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                Verify();
                return Signature2;
            }
            set
            {
                if (!IsInitialized)
                {
                    throw new InvalidOperationException(StringTable.ReadString(5515));
                }
                Signature2 = value;
                if (Signature2 != null)
                {
                    // A non-null value longer than the length threshold ORs a bit into State and
                    // returns early. Null or shorter values fall through to the mask below, so
                    // that bit follows the length of the last value assigned.
                    if (Signature2.Length > NumericConstants.ReadInt32(11179))
                    {
                        State |= (AccessFlags)(NumericConstants.ReadInt32(11183));
                        return;
                    }
                }
                State &= (AccessFlags)(NumericConstants.ReadInt32(11187));
            }
        }

        /// <summary>
        /// The masked State is compared with a constant, turned into 1 or 0, then compared with
        /// another constant. Whether a match yields true therefore depends on that last constant.
        /// </summary>
        public bool IsRegistered
        {
            get
            {
                Verify();
                bool result = (((int)(State & (AccessFlags)(NumericConstants.ReadInt32(11191))) == NumericConstants.ReadInt32(11195)) ? 1 : 0) == NumericConstants.ReadInt32(11199);
                return result;
            }
        }

        /// <summary>
        /// The getter follows the same mask-and-compare pattern as IsRegistered. The setter ORs
        /// bits in for true and ANDs a mask for false, under the same IsInitialized guard as
        /// LicenseKey.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                Verify();
                bool result = (((int)(State & (AccessFlags)(NumericConstants.ReadInt32(11203))) == NumericConstants.ReadInt32(11207)) ? 1 : 0) == NumericConstants.ReadInt32(11211);
                return result;
            }
            set
            {
                if (!IsInitialized)
                {
                    throw new InvalidOperationException(StringTable.ReadString(5515));
                }
                if (value)
                {
                    State |= (AccessFlags)(NumericConstants.ReadInt32(11215));
                }
                else
                {
                    State &= (AccessFlags)(NumericConstants.ReadInt32(11219));
                }
            }
        }
    }
}
