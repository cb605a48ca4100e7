// Helpers the licence record calls: timers, the named count of running copies, hashes, the
// server's URL and form helpers, the export token's encryption and the process query.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Licensing
{
    /// <summary>Calls handler after dueTime milliseconds, then every period milliseconds (once when period is 0).</summary>
    internal class CallbackTimer : IDisposable
    {
        internal readonly int StartTick;
        private readonly System.Threading.Timer timer;

        internal CallbackTimer(uint dueTime, uint period, EventHandler handler)
        {
            StartTick = Environment.TickCount;
            timer = new System.Threading.Timer(state => handler(this, EventArgs.Empty), null, dueTime, period);
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    /// <summary>A named semaphore shared by every copy of the program that uses the same name.</summary>
    internal class NamedWaitHandle : IDisposable
    {
        private readonly Semaphore semaphore;

        internal NamedWaitHandle(short initialCount, short maximumCount, string name)
        {
            semaphore = new Semaphore(initialCount, maximumCount, name);
        }

        internal bool WaitOne(int millisecondsTimeout, bool exitContext)
        {
            return semaphore.WaitOne(millisecondsTimeout, exitContext);
        }

        internal void Release()
        {
            semaphore.Release();
        }

        public void Dispose()
        {
            semaphore.Close();
        }
    }

    /// <summary>The key record's launch log, kept in its owner's key store.</summary>
    internal class KeyLoader
    {
        internal PostClient Owner;

        internal KeyLoader(PostClient owner)
        {
            Owner = owner;
        }

        /// <summary>Stores the time of this launch.</summary>
        internal void RecordLaunch()
        {
            Owner.WriteKeyValue(BitConverter.GetBytes(DateTime.Now.ToFileTime()));
        }
    }

    internal static class Hasher
    {
        /// <summary>A 16-byte hash of text (UTF-8) under seed; null for null or empty text.</summary>
        internal static byte[] ComputeHash(string text, uint seed)
        {
            if (StringUtilities.IsNullOrEmpty(text))
            {
                return null;
            }
            byte[] textBytes = Encoding.UTF8.GetBytes(text);
            byte[] data = new byte[textBytes.Length + 4];
            BitConverter.GetBytes(seed).CopyTo(data, 0);
            textBytes.CopyTo(data, 4);
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(data);
            }
        }

        /// <summary>The keyed hash of data under key.</summary>
        internal static byte[] Hash(byte[] key, byte[] data)
        {
            using (HMACSHA1 hmac = new HMACSHA1(key))
            {
                return hmac.ComputeHash(data);
            }
        }
    }

    internal static class StringHelper
    {
        internal static string AppendPathToUrl(string url, string path)
        {
            return StringUtilities.AppendPathSegment(url, path);
        }

        internal static string ArrayToPostUrl(string[] names, string[] values)
        {
            return StringUtilities.JoinEscaped(names, values);
        }
    }

    /// <summary>Encrypts the export token with AES under a key derived from the record's key.</summary>
    internal static class EncryptionLogic
    {
        internal static int GetKeyLength(byte[] key)
        {
            return key == null ? 0 : key.Length;
        }

        internal static string EncryptToString(byte[] data, byte[] key)
        {
            return Convert.ToBase64String(Encrypt(data, key));
        }

        internal static string EncryptToHexString(byte[] data, byte[] key)
        {
            return BitConverter.ToString(Encrypt(data, key)).Replace("-", string.Empty);
        }

        private static byte[] Encrypt(byte[] data, byte[] key)
        {
            using (SHA256 sha = SHA256.Create())
            using (Aes aes = Aes.Create())
            {
                aes.Key = sha.ComputeHash(key);
                aes.IV = new byte[16];
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    return encryptor.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }

    /// <summary>An error the licence server reported: its reply starts with the marker.</summary>
    internal class ReportedException : Exception
    {
        // The licence server is not in the source, so its marker is not known: a reply is refused.
        internal static string backEndErrorMessageMarker;

        internal ReportedException(string message) : base(message)
        {
        }
    }

    internal static class ProcessInfo
    {
        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr process, int infoClass, out int info, int length, out int returnLength);

        /// <summary>Reads one 32-bit value of the current process's information class.</summary>
        internal static int QueryValue(int infoClass)
        {
            int value, length;
            int status = NtQueryInformationProcess(Process.GetCurrentProcess().Handle, infoClass, out value, sizeof(int), out length);
            if (status != 0)
            {
                throw new InvalidOperationException("Process query " + infoClass + " failed: " + status);
            }
            return value;
        }
    }

    /// <summary>A block of random bytes, as GenerateRandomBlock hands it out.</summary>
    internal class ReferencePair
    {
        internal readonly byte[] Block;

        internal ReferencePair(byte[] block)
        {
            Block = block;
        }
    }

    internal class RandomSource
    {
        internal readonly RandomNumberGenerator Generator;
        internal readonly int Size;

        internal RandomSource(RandomNumberGenerator generator, int size)
        {
            Generator = generator;
            Size = size;
        }
    }

    internal class RangeResolver
    {
        private RandomSource source;

        internal void Initialize(RandomSource source)
        {
            this.source = source;
        }

        internal ReferencePair Resolve()
        {
            byte[] block = new byte[source.Size];
            source.Generator.GetBytes(block);
            return new ReferencePair(block);
        }
    }

    /// <summary>The context a failure was captured in.</summary>
    internal class ErrorContext
    {
    }

    internal delegate void CompletedHandler(object sender, EventArgs e);
}
