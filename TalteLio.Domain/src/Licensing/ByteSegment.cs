// A non-negative big integer made from a sign and big-endian magnitude bytes, with the arithmetic
// ByteSegmentReader runs a key's modular exponent with.
using System;
using System.Numerics;

namespace Licensing
{
    internal class ByteSegment
    {
        private readonly BigInteger value;

        /// <summary>sign is -1, 0 or 1; magnitude holds the absolute value, most significant byte first.</summary>
        internal ByteSegment(int sign, byte[] magnitude)
        {
            byte[] little = new byte[magnitude.Length + 1];
            for (int i = 0; i < magnitude.Length; i++)
            {
                little[i] = magnitude[magnitude.Length - 1 - i];
            }
            BigInteger absolute = new BigInteger(little);
            value = sign < 0 ? -absolute : sign == 0 ? BigInteger.Zero : absolute;
        }

        private ByteSegment(BigInteger value)
        {
            this.value = value;
        }

        /// <summary>The number of bits of the absolute value, without a sign bit.</summary>
        internal int BitLength
        {
            get
            {
                int bits = 0;
                for (BigInteger rest = BigInteger.Abs(value); rest > 0; rest >>= 1)
                {
                    bits++;
                }
                return bits;
            }
        }

        /// <summary>The absolute value, most significant byte first, with no leading zero byte.</summary>
        internal byte[] ToUnsignedBytes()
        {
            byte[] little = BigInteger.Abs(value).ToByteArray();
            int length = little.Length;
            while (length > 1 && little[length - 1] == 0)
            {
                length--;
            }
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                result[i] = little[length - 1 - i];
            }
            return result;
        }

        /// <summary>This value modulo modulus, in [0, modulus).</summary>
        internal ByteSegment Reduce(ByteSegment modulus)
        {
            return new ByteSegment(Modulo(value, modulus.value));
        }

        internal ByteSegment PowerModulo(ByteSegment exponent, ByteSegment modulus)
        {
            return new ByteSegment(BigInteger.ModPow(Modulo(value, modulus.value), exponent.value, modulus.value));
        }

        internal ByteSegment Add(ByteSegment other)
        {
            return new ByteSegment(value + other.value);
        }

        internal ByteSegment Subtract(ByteSegment other)
        {
            return new ByteSegment(value - other.value);
        }

        internal ByteSegment Multiply(ByteSegment other)
        {
            return new ByteSegment(value * other.value);
        }

        /// <summary>
        /// The remainder taken in [0, divisor): Transform's recombination subtracts the two prime
        /// parts, and a negative difference must still land on the residue.
        /// </summary>
        internal ByteSegment Remainder(ByteSegment divisor)
        {
            return new ByteSegment(Modulo(value, divisor.value));
        }

        private static BigInteger Modulo(BigInteger number, BigInteger modulus)
        {
            BigInteger rest = BigInteger.Remainder(number, modulus);
            return rest.Sign < 0 ? rest + modulus : rest;
        }
    }
}
