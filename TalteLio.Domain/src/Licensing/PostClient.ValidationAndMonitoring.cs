// The members of PostClient that its other parts call and do not hold. Every check here answers
// from the key and the record it carries; without a key nothing passes.
using System;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace Licensing
{
    internal partial class PostClient
    {
        /// <summary>The product key the licence key must belong to.</summary>
        public string Serial
        {
            get { return ProductKey; }
            set { ProductKey = value ?? string.Empty; }
        }

        /// <summary>The key file LoadContent and SaveContent use for the file kind.</summary>
        public string UserName
        {
            get { return Company; }
            set { Company = value; }
        }

        /// <summary>The registry route LoadContent and SaveContent start from for the registry kind.</summary>
        public string Edition
        {
            get { return Contact; }
            set { Contact = value; }
        }

        /// <summary>The manifest resource LoadContent reads for the resource kind.</summary>
        public string CompanyName
        {
            get { return Email; }
            set { Email = value; }
        }

        /// <summary>The trial counters, kept in the alternate key store.</summary>
        internal UsageTracker Metrics
        {
            get { return activeSource ?? (activeSource = new UsageTracker(this)); }
        }

        /// <summary>The launch log, kept in the key store.</summary>
        internal KeyLoader Monitor
        {
            get { return loader ?? (loader = new KeyLoader(this)); }
        }

        /// <summary>True when the alternate key store can be opened.</summary>
        internal bool IsAvailable
        {
            get
            {
                using (RegistryKey key = OpenAltStoreKey(false))
                {
                    return key != null;
                }
            }
        }

        /// <summary>The monitor thread watches a user's session, so it runs only in an interactive one.</summary>
        internal bool IsActive3
        {
            get { return Environment.UserInteractive; }
        }

        /// <summary>
        /// The licence check itself. The key text is Base32; its bytes are the licence record,
        /// encrypted under the key pair whose public half is keyMaterial. Both keyMaterial and the
        /// record's layout (the offsets and sizes Serialize writes with) are held in the hidden
        /// number table, which is not shipped, so a given key cannot be read and is refused.
        /// </summary>
        internal bool TryValidate(ref string message)
        {
            byte[] keyBytes = ReadKeyBytes();
            if (StringUtilities.IsNullOrEmpty(keyBytes))
            {
                message = "No licence key has been given.";
                return false;
            }
            if (StringUtilities.IsNullOrEmpty(keyMaterial))
            {
                message = "The key material to read the licence key with is not available.";
                return false;
            }
            byte[] record = CipherTransformer.DecryptBuffer(keyBytes, keyMaterial);
            throw new InvalidOperationException("The licence record's layout is not available, so the licence key cannot be read.");
        }

        /// <summary>True when text holds a character that is neither in the key alphabet nor ignored.</summary>
        internal bool ContainsInvalidChars(string text)
        {
            if (text == null)
            {
                return false;
            }
            foreach (char c in text)
            {
                bool known = (StringUtilities.Base32Alphabet != null && StringUtilities.Base32Alphabet.IndexOf(char.ToUpperInvariant(c)) >= 0)
                    || (StringUtilities.IgnoredChars != null && StringUtilities.IgnoredChars.IndexOf(c) >= 0);
                if (!known)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The key's bytes, decoded once from its Base32 text; null without a key.</summary>
        internal byte[] ReadKeyBytes()
        {
            if (decodedBytes == null && !StringUtilities.IsNullOrEmpty(EventNameSuffix))
            {
                decodedBytes = StringUtilities.DecodeBase32(EventNameSuffix);
            }
            return decodedBytes;
        }

        /// <summary>Drops what was decoded from the previous key.</summary>
        internal void ResetInternalState()
        {
            decodedBytes = null;
        }

        /// <summary>Drops the decoded key; with stopChecks also this instance's timers, threads and named event.</summary>
        internal void Invalidate(bool stopChecks)
        {
            ResetInternalState();
            if (stopChecks)
            {
                StopEventTimer();
                StopSecondaryTimer();
                ReleaseNamedEvent(false);
                if (stopEvent != null)
                {
                    stopEvent.Set();
                }
            }
        }

        internal void Invalidate()
        {
            Invalidate(false);
        }

        /// <summary>Throws unless the licence is valid, so guarded members never answer without one.</summary>
        internal void ValidateConnectionKey()
        {
            if (!Verify())
            {
                throw new InvalidOperationException("The licence key is not valid.");
            }
        }

        internal bool IsMonitorRunning()
        {
            return monitor != null && monitor.IsAlive;
        }

        /// <summary>Stops the threads and timers an earlier evaluation left running.</summary>
        private void PrepareChecks()
        {
            Invalidate(true);
            if (readyEvent != null)
            {
                readyEvent.Set();
            }
        }

        /// <summary>Asks the server once to confirm the key; a refusal raises workerDone.</summary>
        private void WorkerLoop()
        {
            try
            {
                if (VerifyPrimaryKey())
                {
                    lastCheck = DateTime.Now;
                }
                else if (workerDone != null)
                {
                    workerDone(this, EventArgs.Empty);
                }
            }
            finally
            {
                readyEvent.Set();
            }
        }

        /// <summary>Asks the server to confirm the session, then stays alive until stopEvent is set.</summary>
        private void MonitorLoop()
        {
            if (!VerifySecondaryKey() && stopRequested != null)
            {
                stopRequested(this, EventArgs.Empty);
            }
            stopEvent.WaitOne();
        }

        /// <summary>True when the record's MAC (Key) is missing or no longer matches its content.</summary>
        private bool HasViolation()
        {
            byte[] stored = Key;
            if (StringUtilities.IsNullOrEmpty(stored))
            {
                return true;
            }
            try
            {
                Key = null;
                Serialize();
                return Key.Length != stored.Length || !StringUtilities.SegmentsEqual(Key, 0, stored, 0, stored.Length);
            }
            finally
            {
                Key = stored;
            }
        }

        /// <summary>Reads the trial counters from their store again.</summary>
        private void RefreshUsage()
        {
            Metrics.Load();
        }

        /// <summary>True when the record's Checksum is the keyed hash of this machine's identity.</summary>
        private bool IsMachineValid()
        {
            if (StringUtilities.IsNullOrEmpty(Checksum))
            {
                return false;
            }
            byte[] expected = Hasher.Hash(Signature, GetIdentityData());
            return expected.Length == Checksum.Length && StringUtilities.SegmentsEqual(expected, 0, Checksum, 0, Checksum.Length);
        }

        /// <summary>True when the licensed assembly is loaded and matches the record's assembly identity.</summary>
        private bool IsAssemblyValid()
        {
            if (ProviderAssemblyName == null || ProviderAssembly == null)
            {
                return false;
            }
            AssemblyName loaded = ProviderAssembly.GetName();
            if (!AssemblyName.ReferenceMatchesDefinition(ProviderAssemblyName, loaded))
            {
                return false;
            }
            byte[] token = ProviderAssemblyName.GetPublicKeyToken();
            byte[] loadedToken = loaded.GetPublicKeyToken();
            return StringUtilities.IsNullOrEmpty(token)
                || (loadedToken != null && token.Length == loadedToken.Length && StringUtilities.SegmentsEqual(token, 0, loadedToken, 0, token.Length));
        }

        /// <summary>True when the program running this code is the licensed product.</summary>
        private bool IsHostValid()
        {
            Assembly host = Assembly.GetEntryAssembly();
            return host != null && !StringUtilities.IsNullOrEmpty(ProductName)
                && string.Equals(host.GetName().Name, ProductName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>True when the runtime is at least the version the record asks for.</summary>
        private bool IsEnvironmentValid()
        {
            return Environment.Version.Major >= MinimumValue;
        }

        /// <summary>True when the record came from a key signed with the vendor's key pair.</summary>
        private bool IsSignatureValid()
        {
            return signed;
        }

        /// <summary>Closes the named event; with release it first gives back the count this instance took.</summary>
        private void ReleaseNamedEvent(bool release)
        {
            if (namedEvent == null)
            {
                return;
            }
            try
            {
                if (release)
                {
                    namedEvent.Release();
                }
            }
            finally
            {
                namedEvent.Dispose();
                namedEvent = null;
            }
        }

        /// <summary>The licensed run time is over: the cached result is dropped so the next read validates again.</summary>
        private void OnEventTimer(object sender, EventArgs e)
        {
            StopEventTimer();
            Reset();
            if (refreshRequested != null)
            {
                refreshRequested(this, e);
            }
        }

        /// <summary>Counts one more session; when none remain, asks the program to stop.</summary>
        private void OnSecondaryTimer(object sender, EventArgs e)
        {
            Metrics.SessionCount = Metrics.SessionCount + 1;
            if (LevelValue - Metrics.SessionCount <= 0)
            {
                StopSecondaryTimer();
                if (stopRequested != null)
                {
                    stopRequested(this, e);
                }
            }
        }

        private void StopEventTimer()
        {
            if (eventTimer != null)
            {
                eventTimer.Dispose();
                eventTimer = null;
            }
        }

        private void StopSecondaryTimer()
        {
            if (secondaryTimer != null)
            {
                secondaryTimer.Dispose();
                secondaryTimer = null;
            }
        }

        private void SetSecurityProtocol(HttpWebRequest request)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>A fresh random initialisation vector, one AES block long.</summary>
        private byte[] GetIvForEncryption()
        {
            byte[] iv = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(iv);
            }
            return iv;
        }

        private void CleanUpResourceName()
        {
            if (Email != null)
            {
                Email = Email.Trim();
            }
        }

        /// <summary>
        /// Opens the key a registry route names ("HIVE\path\value"): key receives the opened key
        /// (created when create is set) and valueName the route's last part.
        /// </summary>
        private bool ParseRegistryUrl(ref RegistryKey key, ref string valueName, string route, bool create)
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

        /// <summary>Clears the registration so the next read validates again.</summary>
        private void ResetRegistration()
        {
            ActivationKey = null;
            ValidationStateValue = 0;
            Errors.Clear();
        }

        /// <summary>The key as the server takes it.</summary>
        private string FormatEventName(string key)
        {
            return key == null ? string.Empty : key.ToUpperInvariant();
        }

        /// <summary>This machine's identity, as the server and the record's Checksum see it.</summary>
        private byte[] GetIdentityData()
        {
            return Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName);
        }

        /// <summary>The server's reply with its escaped markers restored.</summary>
        private string DecodeResponse(string response)
        {
            return StringUtilities.DecodeBangs(response);
        }
    }
}
