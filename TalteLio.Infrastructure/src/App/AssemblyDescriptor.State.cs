// The state of AssemblyDescriptor and the members its other parts call and do not hold. Every
// check here answers from the key and the record it carries; without a key nothing passes.
using System;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace App
{
    internal partial class AssemblyDescriptor
    {
        internal AccessFlags Status;
        internal LayoutOptions Flags;
        internal LayoutOptions Modes;
        internal Hashtable ErrorLog = new Hashtable();
        internal VersionInfo Info;
        internal SessionLog Session = new SessionLog();
        private DescriptorLink previousLink;
        private DescriptorLink nextLink;
        internal int MinMajor;
        internal int MinMinor;
        internal int MinBuild;
        internal short FirstId;
        internal int RetryCount;
        internal int PeriodFactor;
        internal int TrialDays;
        internal int DefaultDimension;
        internal DateTime ExpiryTime;
        internal DateTime BaseTime;
        /// <summary>The key text.</summary>
        internal string MutexName;
        internal string filePath;
        internal string registryBase;
        internal string manifestName;
        private AssemblyName assemblyName;
        private Assembly assembly;
        private OptionKind errorCategory;
        private StepKind resourceKind;
        internal byte[] BitData;
        internal bool Initialized;
        internal bool IsInteractive = Environment.UserInteractive;
        internal bool IsTrialEnabled;
        internal string hostName;
        internal short Level;
        internal int hashAlgorithm;
        internal int flagsValue;
        internal int versionBuild;
        /// <summary>The public key token the licensed assembly is signed with.</summary>
        internal byte[] Key;
        internal byte[] sessionIv;
        internal string manifestTag;
        internal string resourceName;
        internal string fileVersion;
        internal object evidenceSet;
        private byte[] tokenBytes;
        private ManualResetEvent monitorEvent;
        private ManualResetEvent watchdogEvent;
        private Thread monitorThread;
        private Thread watchdogThread;
        private NamedMutex instanceMutex;
        private ScheduledTimer firstTimer;
        private ScheduledTimer secondTimer;

        public AssemblyDescriptor()
        {
            Info = new VersionInfo(this);
        }

        /// <summary>The key text TryReadContent reads; setting it drops what was learned from the previous key.</summary>
        public string Result
        {
            get { return MutexName; }
            set
            {
                MutexName = value;
                Status = AccessFlags.None;
                IsCachedValueFlush();
            }
        }

        /// <summary>The key's bytes; null without a key.</summary>
        private byte[] GetTokenBytes()
        {
            if (tokenBytes == null && !string.IsNullOrEmpty(MutexName))
            {
                tokenBytes = Encoding.UTF8.GetBytes(MutexName);
            }
            return tokenBytes;
        }

        /// <summary>
        /// The licence check itself. The key carries the licence record, signed with the vendor's
        /// key pair; the key material and the record's layout are held in the hidden number table,
        /// which is not shipped, so a given key cannot be read and is refused.
        /// </summary>
        private bool IsKeyValid()
        {
            if (ArrayHelper.IsNullOrEmpty(GetTokenBytes()))
            {
                return false;
            }
            throw new InvalidOperationException("The licence record's key material and layout are not available, so the licence key cannot be read.");
        }

        /// <summary>True while a monitor thread still runs, so no second one starts.</summary>
        private bool IsMonitorDisabled()
        {
            return monitorThread != null && monitorThread.IsAlive;
        }

        /// <summary>True when the licensed assembly's file no longer has the file version the record names.</summary>
        private bool IsTampered()
        {
            if (assembly == null || string.IsNullOrEmpty(fileVersion))
            {
                return true;
            }
            return FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion != fileVersion;
        }

        /// <summary>True when the licensed assembly is signed with the public key token the record holds.</summary>
        private bool VerifySignature()
        {
            if (assembly == null || ArrayHelper.IsNullOrEmpty(Key))
            {
                return false;
            }
            byte[] token = assembly.GetName().GetPublicKeyToken();
            if (token == null || token.Length != Key.Length)
            {
                return false;
            }
            for (int i = 0; i < token.Length; i++)
            {
                if (token[i] != Key[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>True when the loaded assembly is the one the record names.</summary>
        private bool CheckIntegrity()
        {
            EnsureLoaded();
            return assembly != null && assemblyName != null && AssemblyName.ReferenceMatchesDefinition(assemblyName, assembly.GetName());
        }

        /// <summary>True when this machine is the one the record names.</summary>
        private bool CheckHost()
        {
            return string.Equals(hostName, Environment.MachineName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when the program running this code is the one the record names.</summary>
        private bool CheckAssembly()
        {
            Assembly host = Assembly.GetEntryAssembly();
            return host != null && assemblyName != null && AssemblyName.ReferenceMatchesDefinition(assemblyName, host.GetName());
        }

        /// <summary>True when the runtime is at least the version the record asks for.</summary>
        private bool CheckRuntime()
        {
            return Environment.Version.Major >= Level;
        }

        /// <summary>True unless the clock stands before the record's base time.</summary>
        private bool CheckClock()
        {
            return DateTime.Now >= BaseTime;
        }

        /// <summary>Watches the session until monitorEvent is set.</summary>
        private void MonitorLoop()
        {
            Session.Refresh();
            monitorEvent.WaitOne();
        }

        /// <summary>Reads the version information once more, then stays alive until watchdogEvent is set.</summary>
        private void WatchdogLoop()
        {
            Info.Refresh();
            watchdogEvent.WaitOne();
        }

        /// <summary>Stops the threads, timers and mutex an earlier check left running.</summary>
        private void InitializeState()
        {
            IsCachedValueFlush(true);
            if (watchdogEvent != null)
            {
                watchdogEvent.Set();
            }
        }

        private void RefreshInfo()
        {
            Info.Refresh();
        }

        /// <summary>The licensed run time is over: drop what was learned so the next check starts again.</summary>
        private void OnFirstTimer(object sender, EventArgs e)
        {
            StopFirstTimer();
            IsCachedValueFlush();
        }

        /// <summary>Stops once the trial days have run out.</summary>
        private void OnSecondTimer(object sender, EventArgs e)
        {
            Info.Refresh();
            if (TrialDays - Info.ElapsedDays <= 0)
            {
                StopSecondTimer();
            }
        }

        private void StopFirstTimer()
        {
            if (firstTimer != null)
            {
                firstTimer.Dispose();
                firstTimer = null;
            }
        }

        private void StopSecondTimer()
        {
            if (secondTimer != null)
            {
                secondTimer.Dispose();
                secondTimer = null;
            }
        }

        /// <summary>Loads the assembly Name names when none is loaded yet.</summary>
        private void EnsureLoaded()
        {
            if (assembly == null && assemblyName != null)
            {
                assembly = Assembly.Load(assemblyName);
            }
        }

        private void Regexhelper()
        {
            if (manifestName != null)
            {
                manifestName = manifestName.Trim();
            }
        }

        /// <summary>Closes the instance mutex; with release it first gives back the count this instance took.</summary>
        private void CloseInstanceMutex(bool release)
        {
            if (instanceMutex == null)
            {
                return;
            }
            try
            {
                if (release)
                {
                    instanceMutex.Release();
                }
            }
            finally
            {
                instanceMutex.Dispose();
                instanceMutex = null;
            }
        }

        /// <summary>Drops the decoded key; with stopChecks also this instance's timers, threads and mutex.</summary>
        private void IsCachedValueFlush(bool stopChecks)
        {
            tokenBytes = null;
            if (stopChecks)
            {
                StopFirstTimer();
                StopSecondTimer();
                CloseInstanceMutex(false);
                if (monitorEvent != null)
                {
                    monitorEvent.Set();
                }
            }
        }

        private void IsCachedValueFlush()
        {
            IsCachedValueFlush(false);
        }

        /// <summary>
        /// Opens the key a registry route names ("HIVE\path\value"): key receives the opened key
        /// (created when create is set) and valueName the route's last part.
        /// </summary>
        private bool OpenRegistryKey(ref RegistryKey key, ref string valueName, string route, bool create)
        {
            int first = route.IndexOf('\\');
            int last = route.LastIndexOf('\\');
            if (first < 0 || last <= first)
            {
                return false;
            }
            RegistryKey hive;
            switch (route.Substring(0, first).ToUpperInvariant())
            {
                case "HKEY_CLASSES_ROOT": case "HKCR": hive = Registry.ClassesRoot; break;
                case "HKEY_CURRENT_USER": case "HKCU": hive = Registry.CurrentUser; break;
                case "HKEY_LOCAL_MACHINE": case "HKLM": hive = Registry.LocalMachine; break;
                case "HKEY_USERS": case "HKU": hive = Registry.Users; break;
                default: return false;
            }
            string path = route.Substring(first + 1, last - first - 1);
            key = create ? hive.CreateSubKey(path) : hive.OpenSubKey(path);
            valueName = route.Substring(last + 1);
            return key != null;
        }
    }
}
