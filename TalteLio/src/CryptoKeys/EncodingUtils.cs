// Text helpers of the key code: the Base64 alphabet, hexadecimal text of bytes, the separator and
// escape of SessionState's key=value fields.
using System;
using System.Text;

namespace CryptoKeys
{
    internal static class EncodingUtils
    {
        internal const string Alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";
        internal const string Separator = "=";
        private const string EscapedSeparator = "~=";

        internal static bool IsNullOrEmpty(string text)
        {
            return text == null || text.Length == 0;
        }

        /// <summary>Escapes each separator so SplitFields keeps it inside the field.</summary>
        internal static string Escape(string text)
        {
            return text.Replace(Separator, EscapedSeparator);
        }

        internal static string Unescape(string text)
        {
            return text.Replace(EscapedSeparator, Separator);
        }

        /// <summary>The bytes as hexadecimal text, two digits each.</summary>
        internal static string EncodeBytes(byte[] bytes)
        {
            StringBuilder text = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                text.Append(b.ToString("X2"));
            }
            return text.ToString();
        }

        /// <summary>Reads hexadecimal text back into bytes; characters outside it are skipped.</summary>
        internal static byte[] GetBytes(string text)
        {
            StringBuilder digits = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (Uri.IsHexDigit(c))
                {
                    digits.Append(c);
                }
            }
            byte[] bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.ToString(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>Puts separator between groups of width characters; a missing separator or width leaves text as it is.</summary>
        internal static string Adjust(string text, string separator, int width)
        {
            if (IsNullOrEmpty(separator) || width <= 0)
            {
                return text;
            }
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < text.Length; i += width)
            {
                if (i > 0)
                {
                    result.Append(separator);
                }
                result.Append(text, i, Math.Min(width, text.Length - i));
            }
            return result.ToString();
        }

        internal static bool BytesEqual(byte[] first, int firstOffset, byte[] second, int secondOffset, int length)
        {
            for (int i = 0; i < length; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
