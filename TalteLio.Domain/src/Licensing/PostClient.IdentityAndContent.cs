/*
 * Licensing state for a client: assembly identity, flag bits kept in State, copying between
 * instances, and loading or saving a license text from a file, a registry value or an assembly
 * resource. Nearly every member wraps its body in try/catch, reports through ErrorReporter and
 * rethrows, so one failure may be logged at each level it passes. The flag setters require
 * IsInitialized and set or clear bits in State with masks read from NumericConstants. AssignFrom
 * calls CopyFrom, which calls CopyState and then moves events, timers and the worker through
 * TransferOwnership. LoadContent and SaveContent pick their source from Kind and record inner
 * failures in Errors instead of throwing.
 */
namespace Licensing
{
    using System;
    using System.IO;
    using System.Resources;
    using System.ComponentModel;
    using Microsoft.Win32;

    internal partial class PostClient
    {
        [System.Runtime.InteropServices.ComVisible(false)]
        public System.Reflection.AssemblyName AssemblyIdentity
        {
            // Verify runs before the stored name is returned, so a failed check throws (and is
            // logged) instead of returning a value.
            get
            {
                try { Verify(); return ProviderAssemblyName; }
                catch (Exception __unhandledException) { ErrorReporter.LogGetFailure(__unhandledException, this); throw; }
            }

            set
            {
                try
                {
                    // The initialization check comes before any assignment, so on an uninitialized
                    // instance neither ProviderAssemblyName nor State changes.
                    if (!IsInitialized) { throw new InvalidOperationException(StringTable.ReadString(5515)); }
                    ProviderAssemblyName = value;
                    // A null name clears bits in State with an AND mask, and any other name sets
                    // bits with an OR mask; State is updated together with the stored name.
                    if (value == null)
                    {
                        State = (AccessFlags)((int)State & NumericConstants.ReadInt32(9847));
                    }
                    else
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9851));
                    }
                }
                catch (Exception __unhandledException) { ErrorReporter.LogSetFailure(__unhandledException, this, value); throw; }
            }
        }

        /// <summary>
        /// Read-only: it is derived from State, so it changes only through setters or methods that
        /// write State.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public bool IsStrongNamed
        {
            get
            {
                // The masked State is compared with one constant to give 1 or 0, and that digit is
                // compared with a second constant; the result is true only when the two agree.
                try { Verify(); return (((int)State & NumericConstants.ReadInt32(9855)) == NumericConstants.ReadInt32(9859) ? 1 : 0) == NumericConstants.ReadInt32(9863); }
                catch (Exception __unhandledException) { ErrorReporter.LogGetFailure(__unhandledException, this); throw; }
            }
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool IsFullPublicKey
        {
            get
            {
                // Same two-step test as IsStrongNamed, with its own mask and constants, so both
                // flags can live in the same State word.
                try { Verify(); return (((int)State & NumericConstants.ReadInt32(9867)) == NumericConstants.ReadInt32(9871) ? 1 : 0) == NumericConstants.ReadInt32(9875); }
                catch (Exception __unhandledException) { ErrorReporter.LogGetFailure(__unhandledException, this); throw; }
            }
            set
            {
                try
                {
                    // As with AssemblyIdentity, an uninitialized instance throws before State is
                    // touched.
                    if (!IsInitialized) { throw new InvalidOperationException(StringTable.ReadString(5515)); }
                    // False ANDs State with a clearing mask and true ORs in a setting mask;
                    // calling either twice leaves the same State.
                    if (!value)
                    {
                        State = (AccessFlags)((int)State & NumericConstants.ReadInt32(9879));
                    }
                    else
                    {
                        State = (AccessFlags)((int)State | NumericConstants.ReadInt32(9883));
                    }
                }
                catch (Exception hi) { ErrorReporter.LogSetFailure(hi, this, value); throw; }
            }
        }

        /// <summary>
        /// Unlike the flag properties, neither accessor calls Verify or checks IsInitialized; it
        /// reads and writes ProviderAssembly directly, which the resource branch of LoadContent
        /// then uses.
        /// </summary>
        public System.Reflection.Assembly OwningAssembly
        {
            get
            {
                try { return ProviderAssembly; }
                catch (Exception __unhandledException) { ErrorReporter.LogGetFailure(__unhandledException, this); throw; }
            }

            set
            {
                try { ProviderAssembly = value; }
                catch (Exception __unhandledException) { ErrorReporter.LogSetFailure(__unhandledException, this, value); throw; }
            }
        }

        /// <summary>
        /// ValidationStateValue is copied here because CopyFrom does not copy it. A null argument
        /// fails on its first member access inside CopyState and is logged at each level on the way
        /// out.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Runtime.InteropServices.ComVisible(false)]
        public void AssignFrom(PostClient value)
        {
                try { CopyFrom(value); ValidationStateValue = value.ValidationStateValue; }
                catch (Exception __unhandledException) { ErrorReporter.LogSetFailure(__unhandledException, this, value); throw; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        public virtual void CopyFrom(PostClient that)
        {
                // activeSource and loader are shared with the source rather than copied, and their
                // Owner is pointed at this instance, so the source keeps references to objects
                // that now name a different owner. TransferOwnership runs last, after all values
                // are in place.
                try { CopyState(that); EventNameSuffix = that.EventNameSuffix; activeSource = that.activeSource; if (activeSource != null) { activeSource.Owner = this; } loader = that.loader; if (loader != null) { loader.Owner = this; } ErrorKey = that.ErrorKey; TransferOwnership(that); }
                catch (Exception __unhandledException) { ErrorReporter.LogSetFailure(__unhandledException, this, that); throw; }
        }


        /// <summary>
        /// Each event, timer and worker reference is moved and the source's field is set to null,
        /// so only one instance holds them after the call.
        /// </summary>
        private void TransferOwnership(PostClient source)
        {
                try { namedEvent = source.namedEvent; source.namedEvent = null; eventTimer = source.eventTimer; source.eventTimer = null; secondaryTimer = source.secondaryTimer; source.secondaryTimer = null; readyEvent = source.readyEvent; worker = source.worker; source.readyEvent = null; source.worker = null; }
                catch (Exception __unhandledException) { ErrorReporter.LogSetFailure(__unhandledException, this, source); throw; }
        }


        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void CopyState(PostClient that)
        {
                // Payload2 goes through StringUtilities.CloneBytes and ProviderAssemblyName is
                // cloned, so this instance gets its own AssemblyName object; the other fields are
                // plain assignments. Invalidate is called last, with a flag read from
                // NumericConstants.
                try { State = that.State; LicenseSourceValue = that.LicenseSourceValue; ExtendedState = that.ExtendedState; Provider = that.Provider; Payload2 = StringUtilities.CloneBytes(that.Payload2); BaseDate = that.BaseDate; ExpiresAt = that.ExpiresAt; Nonce = that.Nonce; Checksum = that.Checksum; MinimumValue = that.MinimumValue; ProductName = that.ProductName; Key = that.Key; EndOffset = that.EndOffset; StartDay = that.StartDay; EndDay = that.EndDay; MajorRank = that.MajorRank; MinorRank = that.MinorRank; LevelValue = that.LevelValue; rankValue = that.rankValue; Signature2 = that.Signature2; TrialSpan = that.TrialSpan; Generation = that.Generation; lastCheck = that.lastCheck; ProviderAssemblyName = that.ProviderAssemblyName != null ? that.ProviderAssemblyName.Clone() as System.Reflection.AssemblyName : null; Invalidate(NumericConstants.ReadInt32(9887) != 0); }
                catch (Exception hd) { ErrorReporter.LogSetFailure(hd, this, that); throw; }
        }


        /// <summary>
        /// Public name over Kind, the value that selects which branch LoadContent and SaveContent
        /// take.
        /// </summary>
        public ReadMode ErrorTable
        {
            get
            {
                try { return Kind; }
                catch (Exception __unhandledException) { ErrorReporter.LogGetFailure(__unhandledException, this); throw; }
            }
            set
            {
                // Changing the kind resets ErrorKey and ValidationStateValue to constant values,
                // calls Invalidate and clears Errors, so errors recorded for the previous source
                // are dropped.
                try { Kind = value; ErrorKey = (TraceFlags)NumericConstants.ReadInt32(9891); ValidationStateValue = (WaitStage)NumericConstants.ReadInt32(9895); Invalidate(); Errors.Clear(); }
                catch (Exception ho) { ErrorReporter.LogSetFailure(ho, this, value); throw; }
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        public virtual bool LoadContent()
        {
            // All locals are declared before the try so the outer catch can pass each of them to
            // ErrorReporter.
            bool result = false;
            StreamReader streamReader = null;
            RegistryKey regkey = null;
            string regPath = null;
            string nextRoute = null;
            object o = null;
            byte[] v = null;
            Exception registryError = null;
            string resourceName = null;
            int i = 0;
            Stream stream = null;
            StreamReader sr = null;
            string resfile = null;
            string resItem = null;
            ResourceManager rm = null;
            Exception error = null;
            try
            {
                result = NumericConstants.ReadInt32(9899) != 0;
                try
                {
                    // The three Kind tests are separate ifs rather than else-if; each compares
                    // Kind with its own constant.
                    if ((int)Kind == NumericConstants.ReadInt32(9903))
                    {
                        // File.OpenText reads UserName as UTF-8 and the whole text goes into Key2;
                        // a missing file throws and ends in the inner catch.
                        using (streamReader = File.OpenText(UserName))
                        {
                            Key2 = streamReader.ReadToEnd();
                            result = NumericConstants.ReadInt32(9907) != 0;
                        }
                    }

                    if ((int)Kind == NumericConstants.ReadInt32(9911))
                    {
                        regkey = null;
                        regPath = null;
                        // Registry lookup starts from Edition and retries with the route rewritten
                        // by StripPrefix until a value is read or StripPrefix returns null.
                        nextRoute = Edition;
                        do
                        {
                            try
                            {
                                // ParseRegistryUrl fills regkey and regPath from the route through
                                // the ref parameters; only when it returns true is a key opened
                                // and read.
                                if (ParseRegistryUrl(ref regkey, ref regPath, nextRoute, NumericConstants.ReadInt32(9915) != 0))
                                {
                                    using (regkey)
                                    {
                                        o = regkey.GetValue(regPath);
                                        if (o != null)
                                        {
                                            // A binary value is decoded as UTF-8 over v.Length
                                            // bytes; the matching Errors entry is cleared on
                                            // success, so a failure logged for an earlier route
                                            // does not remain.
                                            if (o is byte[])
                                            {
                                                v = (byte[])o;
                                                Key2 = System.Text.Encoding.UTF8.GetString(v, NumericConstants.ReadInt32(9919), v.Length);
                                                result = NumericConstants.ReadInt32(9923) != 0;
                                                Errors[(TraceFlags)NumericConstants.ReadInt32(9927)] = null;
                                            }
                                            else if (o is string)
                                            {
                                                Key2 = (string)o;
                                                result = NumericConstants.ReadInt32(9931) != 0;
                                                Errors[(TraceFlags)NumericConstants.ReadInt32(9935)] = null;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A registry failure is kept in Errors and does not leave the
                                // loop, so the next route is still tried.
                                registryError = e;
                                Errors[(TraceFlags)NumericConstants.ReadInt32(9939)] = registryError;
                            }

                            if (result)
                            {
                                break;
                            }

                            // StripPrefix returns null when the route lacks its prefix, which ends
                            // the do-while.
                            nextRoute = StripPrefix(nextRoute);
                        } while (nextRoute != null);
                    }

                    if ((int)Kind == NumericConstants.ReadInt32(9943))
                    {
                        resourceName = Email;
                        // resourceName already holds the value of Email at this point, so the
                        // split below works on that copy.
                        CleanUpResourceName();

                        // The position of the separator character decides between one embedded
                        // resource and a ResourceManager entry.
                        i = resourceName.IndexOf((char)NumericConstants.ReadInt32(9947));

                        if (i == NumericConstants.ReadInt32(9951))
                        {
                            // The whole name is looked up as a manifest resource of
                            // ProviderAssembly; a null stream leaves result unchanged.
                            stream = ProviderAssembly.GetManifestResourceStream(resourceName);

                            if (stream != null)
                            {
                                // The resource is read as ASCII, not UTF-8 like the file and
                                // registry branches.
                                sr = new StreamReader(stream, System.Text.Encoding.ASCII);

                                Key2 = sr.ReadToEnd();

                                sr.Close();
                                stream.Close();

                                result = NumericConstants.ReadInt32(9955) != 0;
                            }
                        }
                        else
                        {
                            // Text before the separator, with a string removed, is the resource
                            // base name; text after it, past an offset, is the item key.
                            resfile = resourceName.Substring(NumericConstants.ReadInt32(9959), i);
                            resfile = resfile.Replace(StringTable.ReadString(7876), "");
                            resItem = resourceName.Substring(i + NumericConstants.ReadInt32(9963));
                            rm = new ResourceManager(resfile, ProviderAssembly);
                            // The as-cast gives null for a missing or non-string item, and result
                            // is set on the next lines either way.
                            Key2 = rm.GetObject(resItem) as string;
                            rm.ReleaseAllResources();

                            result = NumericConstants.ReadInt32(9967) != 0;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure in the chosen branch is stored in Errors and the current result
                    // is returned instead of the exception.
                    error = e;
                    Errors[(TraceFlags)NumericConstants.ReadInt32(9971)] = error;
                }
                return result;
            }
            catch (Exception __unhandledException)
            {
                // Snapshot of the method's locals, passed to ErrorReporter before rethrowing.
                object[] __state = new object[] { this, result, streamReader, regkey, regPath, nextRoute, regkey, o, v, registryError, resourceName, i, stream, sr, resfile, resItem, rm, error };
                ErrorReporter.LogChangedDataFailure(__unhandledException, __state);
                throw;
            }
        }


        private string StripPrefix(string text)
        {
                // String.Replace changes every occurrence of the prefix text, not only the leading
                // one; text without the prefix gives null.
                try { if (text.StartsWith(StringTable.ReadString(7897))) { return text.Replace(StringTable.ReadString(7897), StringTable.ReadString(7918)); } return null; }
                catch (Exception hd) { ErrorReporter.LogSetFailure(hd, this, text); throw; }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        public virtual bool SaveContent()
        {
            bool result = false;
            StreamWriter streamWriter = null;
            RegistryKey regkey = null;
            string regPath = null;
            string nextRoute = null;
            byte[] value = null;
            Exception registryError = null;
            Exception error = null;
            try
            {
                result = NumericConstants.ReadInt32(10051) != 0;
                try
                {
                    // File.CreateText overwrites or creates UserName and writes EventNameSuffix,
                    // not Key2, the property that LoadContent fills.
                    if ((int)Kind == NumericConstants.ReadInt32(10055))
                    {
                        using (streamWriter = File.CreateText(UserName))
                        {
                            streamWriter.Write(EventNameSuffix);
                            result = NumericConstants.ReadInt32(10059) != 0;
                        }
                    }

                    if ((int)Kind == NumericConstants.ReadInt32(10063))
                    {
                        regkey = null;
                        regPath = null;
                        // Same route walk as LoadContent: start at Edition and stop at the first
                        // successful write or when StripPrefix returns null.
                        nextRoute = Edition;
                        do
                        {
                            try
                            {
                                if (ParseRegistryUrl(ref regkey, ref regPath, nextRoute, NumericConstants.ReadInt32(10067) != 0))
                                {
                                    using (regkey)
                                    {
                                        // The text is stored as UTF-8 bytes, a binary value that
                                        // the byte[] branch of LoadContent decodes.
                                        value = System.Text.Encoding.UTF8.GetBytes(EventNameSuffix);
                                        regkey.SetValue(regPath, value);
                                        result = NumericConstants.ReadInt32(10071) != 0;
                                        Errors[(TraceFlags)NumericConstants.ReadInt32(10075)] = null;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                registryError = e;
                                Errors[(TraceFlags)NumericConstants.ReadInt32(10079)] = registryError;
                            }

                            if (result)
                            {
                                break;
                            }

                            nextRoute = StripPrefix(nextRoute);
                        } while (nextRoute != null);
                    }
                    // Resource content cannot be written; the exception raised here is caught just
                    // below, recorded in Errors, and the call returns false-like result.
                    if ((int)Kind == NumericConstants.ReadInt32(10083))
                    {
                        throw new InvalidOperationException(StringTable.ReadString(7973));
                    }
                }
                catch (Exception e)
                {
                    // Inner failures, including the resource case above, end up in Errors and do
                    // not escape the method.
                    error = e;
                    Errors[(TraceFlags)NumericConstants.ReadInt32(10087)] = error;
                }
                return result;
            }
            catch (Exception __unhandledException)
            {
                // Reached only when the inner handling itself throws; every local is passed to
                // ErrorReporter before rethrowing.
                ErrorReporter.LogMethodFailure(__unhandledException, this, result, streamWriter, regkey, regPath, nextRoute, regkey, value, registryError, error);
                throw;
            }
        }
    }
}
