/*
 * Builds the byte form of a sequence of text fields for SessionState to store, each UTF-8 encoded
 * and followed by EncodingUtils.Separator. ToByteArray caches its first result, so fields written
 * after that call are not returned.
 */
using System;
using System.IO;
using System.Text;

namespace CryptoKeys
{
    internal class StateWriter
    {
        internal MemoryStream buffer;
        internal byte[] data;
        /// <summary>
        /// Encoding buffer that is reused across fields and only grows.
        /// </summary>
        internal byte[] scratch = new byte[128];

        internal StateWriter()
        {
            buffer = new MemoryStream();
        }
        private static byte[] separatorBytes = UTF8Encoding.UTF8.GetBytes(EncodingUtils.Separator);
        private static byte[] nullBytes = UTF8Encoding.UTF8.GetBytes("NULL");

        internal void WriteField(String value)
        {
            int byteCount;
            int written;

            // A null field is written as a bare separator, an empty one as the word NULL, and a
            // literal NULL as ~NULL, so SplitFields can tell the three apart.
            if (value == null)
            {
                buffer.Write(separatorBytes, 0, separatorBytes.Length);
                return;
            }

            if (value.Length == 0)
            {
                buffer.Write(nullBytes, 0, nullBytes.Length);
                buffer.Write(separatorBytes, 0, separatorBytes.Length);
                return;
            }

            if (value.Length == 4)
            {
                if (value == "NULL")
                {
                    value = "~NULL";
                }
            }

            value = EncodingUtils.Escape(value);
            byteCount = UTF8Encoding.UTF8.GetByteCount(value);
            if (byteCount > scratch.Length)
            {
                // Grows to at least double. For example, a 300-byte field turns the 128-byte
                // buffer into 300 bytes, and a 200-byte field turns it into 256.
                scratch = new byte[System.Math.Max(byteCount, scratch.Length * 2)];
            }

            written = UTF8Encoding.UTF8.GetBytes(value, 0, value.Length, scratch, 0);
            buffer.Write(scratch, 0, written);
            buffer.Write(separatorBytes, 0, separatorBytes.Length);
        }

        internal Byte[] ToByteArray()
        {
            if (data != null)
            {
                return data;
            }

            // If nothing was written the result is null, which SessionState.TrySave replaces with
            // its two-byte block.
            if (buffer.Position == 0)
            {
                return null;
            }

            data = buffer.ToArray();
            return data;
        }

        /// <summary>
        /// Replaces the cached result, so ToByteArray then returns these bytes instead of the
        /// buffer contents.
        /// </summary>
        internal void SetBytes(Byte[] bytes)
        {
            data = bytes;
        }
    }
}
