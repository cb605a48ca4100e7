/*
 * Reads and writes string values under a subkey of the current user's registry hive, using the
 * built-in subkey path unless the constructor is given another.
 */
using Microsoft.Win32;

namespace TalteLio.Services
{
    public class RegistrySvc
    {
        private string subKey = @"SOFTWARE\BraleRa\TalteLio";

        public RegistrySvc() { }

        public RegistrySvc(string subKey)
        {
            this.subKey = subKey;
        }

        public string Read(string keyName, string defaultValue)
        {
            RegistryKey rk = Registry.CurrentUser;

            RegistryKey sk1 = rk.OpenSubKey(subKey);

            if (sk1 == null)
            {
                return defaultValue;
            }
            else
            {
                object result = sk1.GetValue(keyName);
                sk1.Close();
                if (result == null)
                    result = defaultValue;
                // Non-string values come back as their ToString text. A missing subkey or value
                // yields defaultValue.
                return result.ToString();
            }
        }

        public void Write(string keyName, string value)
        {
            RegistryKey rk = Registry.CurrentUser;
            // Creates the subkey if it is absent, then reopens it writable for SetValue.
            rk.CreateSubKey(subKey).Close();
            RegistryKey sk1 = rk.OpenSubKey(subKey, true);

            sk1.SetValue(keyName, value);
            sk1.Close();
        }

    }
}
