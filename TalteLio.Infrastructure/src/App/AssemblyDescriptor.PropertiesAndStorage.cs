/*
 * Gives an assembly descriptor its name and its loaded and hidden properties, lets one instance
 * take over another's state, and reads or writes a text value from the source chosen by Resolver:
 * a file path, a registry value or an assembly resource. Name, IsLoaded and IsHidden call
 * EnsureLoaded before reading. Their setters require Initialized and then set or clear bits in
 * Flags. CopyFromCore copies value state through CopyBaseState, points the neighbour links back at
 * the new owner and moves the handles out of the source. TryReadContent and TryWriteContent log
 * failures in ErrorLog under one key and return false; registry access retries with the section
 * name from StripPrefix until it returns null. Every member reports an unexpected exception
 * through ErrorReporter and rethrows it.
 */
using System;
using System.IO;
using System.Text;
using System.Resources;
using System.Reflection;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace App
{
    internal partial class AssemblyDescriptor
    {
        #region Properties

        /// <summary>
        /// The AssemblyName to use.
        /// </summary>
        [ComVisible(false)]
        public AssemblyName Name
        {
            // EnsureLoaded runs before the field is returned, so a failure there is reported and
            // rethrown instead of a value being returned.
            get
            {
                try
                {
                    EnsureLoaded();
                    return assemblyName;
                }
                catch (Exception ex)
                {
                    // The bare throw rethrows the same exception with its original stack trace
                    // after ErrorReporter has seen it along with this instance.
                    ErrorReporter.Report(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // The Initialized check comes first, so a refused set leaves both the name
                    // field and Flags unchanged.
                    if (!Initialized)
                    {
                        throw new InvalidOperationException(StringTable.GetString(2375));
                    }
                    // The field is assigned before the flag update, so a null value clears the
                    // stored name as well as changing Flags.
                    assemblyName = value;
                    // A null name clears bits in Flags by AND with a mask from ConstantPool; any
                    // other name sets bits by OR with a second constant, and the early return
                    // keeps the two updates exclusive.
                    if (value == null)
                    {
                        Flags = (LayoutOptions)((int)Flags & ConstantPool.GetInt(9147));
                        return;
                    }
                    Flags = (LayoutOptions)((int)Flags | ConstantPool.GetInt(9151));
                }
                catch (Exception ex)
                {
                    // ReportWithValue also receives the value that was being assigned, so the
                    // report shows what the caller tried to set.
                    ErrorReporter.ReportWithValue(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// True if the loaded flag is set.
        /// </summary>
        [ComVisible(false)]
        public bool IsLoaded
        {
            get
            {
                try
                {
                    EnsureLoaded();
                    // Masks Flags and compares the result with one constant to get 1 or 0, then
                    // compares that with a third constant; the property is true only when this
                    // last comparison holds.
                    return (((int)Flags & ConstantPool.GetInt(9155)) == ConstantPool.GetInt(9159) ? 1 : 0) == ConstantPool.GetInt(9163);
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex, this);
                    throw;
                }
            }
        }

        /// <summary>
        /// True if the hidden flag is set.
        /// </summary>
        [ComVisible(false)]
        public bool IsHidden
        {
            get
            {
                try
                {
                    EnsureLoaded();
                    // The same mask, compare and compare-again pattern as IsLoaded, using a
                    // different set of constants.
                    return (((int)Flags & ConstantPool.GetInt(9167)) == ConstantPool.GetInt(9171) ? 1 : 0) == ConstantPool.GetInt(9175);
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (!Initialized)
                    {
                        throw new InvalidOperationException(StringTable.GetString(2375));
                    }
                    // false clears bits in Flags by AND with a mask; true sets bits by OR, with
                    // the return keeping the branches apart.
                    if (!value)
                    {
                        Flags = (LayoutOptions)((int)Flags & ConstantPool.GetInt(9179));
                        return;
                    }
                    Flags = (LayoutOptions)((int)Flags | ConstantPool.GetInt(9183));
                }
                catch (Exception ex)
                {
                    ErrorReporter.ReportWithValue(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// The Assembly to use.
        /// </summary>
        public Assembly LoadedAssembly
        {
            get
            {
                try
                {
                    // Plain field access with no EnsureLoaded call and no Initialized check,
                    // unlike Name.
                    return assembly;
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    assembly = value;
                }
                catch (Exception ex)
                {
                    ErrorReporter.ReportWithValue(ex, this, value);
                    throw;
                }
            }
        }

        #endregion

        #region Copy

        /// <summary>
        /// Copy the handler.
        /// </summary>
        [ComVisible(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void CopyFrom(AssemblyDescriptor handler)
        {
            try
            {
                // The overridable copy runs first, then errorCategory is copied here, since
                // CopyFromCore itself does not set it.
                CopyFromCore(handler);
                errorCategory = handler.errorCategory;
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportWithValue(ex, this, handler);
                throw;
            }
        }

        /// <summary>
        /// Copy the handler.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        public virtual void CopyFromCore(AssemblyDescriptor handler)
        {
            try
            {
                // Values come first; then the links are taken over and each one's Parent is set to
                // this, so the neighbours refer to the new owner instead of handler.
                CopyBaseState(handler); //The clone the data.
                MutexName = handler.MutexName;
                previousLink = handler.previousLink;
                if (previousLink != null) previousLink.Parent = this; //The reset the parent.
                nextLink = handler.nextLink;
                if (nextLink != null) nextLink.Parent = this; //The reset the parent.
                Status = handler.Status;
                // Handles are moved last, after Status, so the source gives them up only after
                // every other field has been copied.
                TransferHandles(handler);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportWithValue(ex, this, handler);
                throw;
            }
        }

        /// <summary>
        /// Take over the handles of the handler.
        /// </summary>
        private void TransferHandles(AssemblyDescriptor handler)
        {
            try
            {
                // Each handle is moved rather than shared: the source field is set to null right
                // after the copy, so handler no longer refers to it.
                instanceMutex = handler.instanceMutex;
                handler.instanceMutex = null;
                firstTimer = handler.firstTimer;
                handler.firstTimer = null;
                secondTimer = handler.secondTimer;
                handler.secondTimer = null;
                // The watchdog event and thread are taken together before both source fields are
                // cleared.
                watchdogEvent = handler.watchdogEvent;
                watchdogThread = handler.watchdogThread;
                handler.watchdogEvent = null;
                handler.watchdogThread = null;
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportWithValue(ex, this, handler);
                throw;
            }
        }

        /// <summary>
        /// Clone the data by value.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void CopyBaseState(AssemblyDescriptor handler)
        {
            try
            {
                // Most fields are assigned directly; BitData goes through ArrayHelper.Clone and
                // assemblyName through AssemblyName.Clone instead.
                Flags = handler.Flags;
                hostName = handler.hostName;
                Modes = handler.Modes;
                Level = handler.Level;
                BitData = ArrayHelper.Clone(handler.BitData);
                BaseTime = handler.BaseTime;
                ExpiryTime = handler.ExpiryTime;
                hashAlgorithm = handler.hashAlgorithm;
                flagsValue = handler.flagsValue;
                versionBuild = handler.versionBuild;
                Key = handler.Key;
                sessionIv = handler.sessionIv;
                MinMajor = handler.MinMajor;
                MinMinor = handler.MinMinor;
                MinBuild = handler.MinBuild;
                FirstId = handler.FirstId;
                PeriodFactor = handler.PeriodFactor;
                TrialDays = handler.TrialDays;
                manifestTag = handler.manifestTag;
                resourceName = handler.resourceName;
                fileVersion = handler.fileVersion;
                RetryCount = handler.RetryCount;
                evidenceSet = handler.evidenceSet;
                // -- Use the clone as both objects use them value.
                this.assemblyName = handler.assemblyName == null ? null : handler.assemblyName.Clone() as AssemblyName;
                //  -- Flush to rest cached values.
                IsCachedValueFlush(ConstantPool.GetInt(9187) != 0);
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportWithValue(ex, this, handler);
                throw;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The Source to use.
        /// </summary>
        public StepKind Resolver
        {
            get
            {
                try
                {
                    return resourceKind;
                }
                catch (Exception ex)
                {
                    ErrorReporter.Report(ex, this);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Switching the source resets Status, errorCategory, cached values and
                    // ErrorLog, so errors logged for the old source do not linger after the
                    // switch.
                    resourceKind = value;
                    Status = AccessFlags.None;
                    errorCategory = OptionKind.None;
                    IsCachedValueFlush();
                    ErrorLog.Clear();
                }
                catch (Exception ex)
                {
                    ErrorReporter.ReportWithValue(ex, this, value);
                    throw;
                }
            }
        }

        /// <summary>
        /// Read 
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        public virtual bool TryReadContent()
        {
            // All working values are declared before the try so the outer catch can hand their
            // current state to ReportWithLocals.
            bool result = false;
            StreamReader reader = null;
            RegistryKey testKey = null;
            string valueName = null, section = null;
            RegistryKey openedKey = null;
            object obj = null;
            byte[] buffer = null;
            Exception keyError = null;
            string key = null;
            int end = 0;
            Stream resource = null;
            StreamReader resourceReader = null;
            string filename = null, name = null;
            ResourceManager manager = null;
            Exception readError = null;
            try
            {
                // --
                try
                {
                    // The three source checks are separate ifs, not else-if; since resourceKind
                    // has one value, only one branch runs.
                    if (resourceKind == StepKind.Path)
                    {
                        // The using block disposes the reader even if ReadToEnd throws; result
                        // becomes true only after the whole file has been read.
                        using (reader = File.OpenText(filePath))
                        {
                            Result = reader.ReadToEnd();
                            result = true;
                        }
                    }
                    // --
                    if (resourceKind == StepKind.Registry)
                    {
                        testKey = null;
                        valueName = null;
                        // The search starts at registryBase, and each failed pass replaces the
                        // section with StripPrefix's result. It ends when a read succeeds or
                        // StripPrefix returns null. For example, if the first section gives no
                        // value and starts with the prefix, one more pass runs on the replaced
                        // name; if that name does not start with the prefix, the next call returns
                        // null and the loop stops.
                        section = registryBase;
                        do
                        {
                            try
                            {
                                // OpenRegistryKey fills testKey and valueName through ref; the
                                // boolean passed comes from a ConstantPool entry.
                                if (OpenRegistryKey(ref testKey, ref valueName, section, ConstantPool.GetInt(9215) != 0))
                                {
                                    using (openedKey = testKey)
                                    {
                                        obj = testKey.GetValue(valueName);
                                        // A byte[] value is decoded as UTF-8 and a string value is
                                        // taken as it is; any other type, or a missing value,
                                        // leaves result false so the next section is tried.
                                        if (obj is byte[])
                                        {
                                            buffer = (byte[])obj;
                                            Result = Encoding.UTF8.GetString(buffer, 0, buffer.Length);
                                            result = true;
                                            // A success clears the ErrorLog entry, so an error
                                            // logged for an earlier section does not remain.
                                            ErrorLog[AccessFlags.distributionAdministration] = null;
                                        }
                                        else if (obj is string)
                                        {
                                            Result = (string)obj;
                                            result = true;
                                            ErrorLog[AccessFlags.distributionAdministration] = null;
                                        }
                                    }
                                }
                            }
                            catch (Exception registryError)
                            {
                                // An exception for one section is logged under the shared key but
                                // does not stop the loop; a later success clears it again.
                                keyError = registryError;
                                ErrorLog[AccessFlags.distributionAdministration] = keyError;
                            }
                            if (result) break;
                            section = StripPrefix(section);
                        }
                        while (section != null);
                    }
                    // --- Read the Assembly resouce stream ---------------------
                    if (resourceKind == StepKind.Assembly)
                    {
                        key = manifestName;
                        Regexhelper();

                        // A separator char from ConstantPool splits the key. If IndexOf returns
                        // -1, the whole key names a manifest stream. Otherwise the text before the
                        // separator, with one string removed, is the ResourceManager base name,
                        // and the text after it is the entry name.
                        end = key.IndexOf((char)ConstantPool.GetInt(9247));
                        if (end == -1)
                        {
                            // A null stream means no such resource: result stays false and nothing
                            // is written to ErrorLog.
                            resource = assembly.GetManifestResourceStream(key);
                            if (resource != null)
                            {
                                // The stream is decoded as ASCII text.
                                resourceReader = new StreamReader(resource, Encoding.ASCII);
                                Result = resourceReader.ReadToEnd();
                                resourceReader.Close();
                                resource.Close();
                                result = true;
                            }
                        }
                        else
                        {
                            filename = key.Substring(0, end);
                            filename = filename.Replace(StringTable.GetString(4743), "");
                            name = key.Substring(end + 1);
                            manager =
                            new ResourceManager(filename, assembly);
                            // The as cast gives null for a missing or non-string entry, and result
                            // is still set to true on this path.
                            Result = manager.GetObject(name) as string;
                            // ReleaseAllResources lets the manager drop the resource sets it
                            // opened once the one entry has been read.
                            manager.ReleaseAllResources();
                            result = true;
                        }
                    }
                }
                catch (Exception error)
                {
                    // Any failure in the chosen branch, including a null assembly, is logged under
                    // the shared key and becomes a false return instead of an exception.
                    readError = error;
                    ErrorLog[AccessFlags.distributionAdministration] = readError;
                }
                // --
                return result;
            }
            catch (Exception ex)
            {
                // The locals are packed in declaration order so ReportWithLocals sees their values
                // at the moment of failure.
                object[] index = new object[] { this, result, reader, testKey, valueName, section, openedKey, obj, buffer, keyError, key, end, resource, resourceReader, filename, name, manager, readError };
                ErrorReporter.ReportWithLocals(ex, index);
                throw;
            }
        }

        /// <summary>
        /// Read section name to local name
        /// </summary>
        private string StripPrefix(string name)
        {
            try
            {
                // A name with the prefix has every occurrence of that string replaced, not only
                // the leading one; any other name returns null, which ends the caller's loop.
                if (name.StartsWith(StringTable.GetString(4764)))
                {
                    return name.Replace(StringTable.GetString(4764), StringTable.GetString(4785));
                }
                return null;
            }
            catch (Exception ex)
            {
                ErrorReporter.ReportWithValue(ex, this, name);
                throw;
            }
        }

        /// <summary>
        /// Write this values to the registry.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        public virtual bool TryWriteContent()
        {
            bool result = false;
            StreamWriter writer = null;
            RegistryKey testKey = null;
            string valueName = null, section = null;
            RegistryKey openedKey = null;
            byte[] bytes = null;
            Exception keyError = null, writeError = null;
            try
            {
                // --
                try
                {
                    // The file content is MutexName; File.CreateText replaces any existing content
                    // at filePath.
                    if (resourceKind == StepKind.Path)
                    {
                        using (writer = File.CreateText(filePath))
                        {
                            writer.Write(MutexName);
                            result = true;
                        }
                    }
                    // --
                    if (resourceKind == StepKind.Registry)
                    {
                        testKey = null;
                        valueName = null;
                        // The section search is the same as in TryReadContent: each section is
                        // tried until one write succeeds or StripPrefix returns null.
                        section = registryBase;
                        do
                        {
                            try
                            {
                                if (OpenRegistryKey(ref testKey, ref valueName, section, ConstantPool.GetInt(9367) != 0))
                                {
                                    using (openedKey = testKey)
                                    {
                                        // The value is stored as UTF-8 bytes, which
                                        // TryReadContent's byte[] branch decodes back. A null
                                        // MutexName makes GetBytes throw, which is logged, and
                                        // then the next section is tried.
                                        bytes = Encoding.UTF8.GetBytes(MutexName);
                                        testKey.SetValue(valueName, bytes);
                                        result = true;
                                        ErrorLog[AccessFlags.distributionAdministration] = null;
                                    }
                                }
                            }
                            catch (Exception registryError)
                            {
                                keyError = registryError;
                                ErrorLog[AccessFlags.distributionAdministration] = keyError;
                            }
                            if (result) break;
                            section = StripPrefix(section);
                        }
                        while (section != null);
                    }
                    // --
                    if (resourceKind == StepKind.Assembly)
                    {
                        // Assembly resources cannot be written; this throw is caught just below,
                        // so the caller gets false with the exception in ErrorLog.
                        throw new InvalidOperationException(StringTable.GetString(4840));
                    }
                }
                catch (Exception error)
                {
                    writeError = error;
                    ErrorLog[AccessFlags.distributionAdministration] = writeError;
                }
                // --
                return result;
            }
            catch (Exception ex)
            {
                // Unlike TryReadContent, the locals are passed as separate arguments instead of
                // one array.
                ErrorReporter.ReportWithState(ex, this, result, writer, testKey, valueName, section, openedKey, bytes, keyError, writeError);
                throw;
            }
        }

        #endregion
    }
}
