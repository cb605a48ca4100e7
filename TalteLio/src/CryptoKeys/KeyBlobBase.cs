// The public part of an RSA key (modulus and exponent) and the big integers a key blob holds.
using System;
using System.Numerics;

namespace CryptoKeys
{
    internal class KeyBlobBase
    {
        internal readonly bool IsPrivate;
        internal readonly IntegerField Modulus;
        internal readonly IntegerField Exponent;

        internal KeyBlobBase(bool isPrivate, IntegerField modulus, IntegerField exponent)
        {
            IsPrivate = isPrivate;
            Modulus = modulus;
            Exponent = exponent;
        }

        /// <summary>Writes source behind a 16-bit length prefix and returns the offset just past it.</summary>
        internal static int WriteField(byte[] source, byte[] target, int offset)
        {
            BitConverter.GetBytes((short)source.Length).CopyTo(target, offset);
            offset += sizeof(short);
            source.CopyTo(target, offset);
            return offset + source.Length;
        }

        /// <summary>Reads a field WriteField wrote and moves offset past it.</summary>
        internal static byte[] ReadField(byte[] source, ref int offset)
        {
            int length = BitConverter.ToInt16(source, offset);
            offset += sizeof(short);
            byte[] field = new byte[length];
            Array.Copy(source, offset, field, 0, length);
            offset += length;
            return field;
        }
    }

    /// <summary>A big integer made from a sign (-1, 0 or 1) and big-endian magnitude bytes.</summary>
    internal class IntegerField
    {
        internal readonly BigInteger Value;

        internal IntegerField(int sign, byte[] magnitude)
        {
            byte[] little = new byte[magnitude.Length + 1];
            for (int i = 0; i < magnitude.Length; i++)
            {
                little[i] = magnitude[magnitude.Length - 1 - i];
            }
            BigInteger absolute = new BigInteger(little);
            Value = sign < 0 ? -absolute : sign == 0 ? BigInteger.Zero : absolute;
        }

        /// <summary>The value as two's-complement bytes, most significant first.</summary>
        internal byte[] ToByteArray()
        {
            byte[] bytes = Value.ToByteArray();
            Array.Reverse(bytes);
            return bytes;
        }
    }
}
