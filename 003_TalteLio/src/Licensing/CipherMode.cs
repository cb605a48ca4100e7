// The parameter types a ByteSegmentReader is initialized with: CipherMode is any key parameter,
// IGuardedValue a key that knows whether it is the private half, and AlternateDecryptorFactory a
// private key that carries its prime factors, so Transform can work one prime at a time.
using System;

namespace Licensing
{
    internal class CipherMode
    {
    }

    internal class IGuardedValue : CipherMode
    {
        internal readonly bool IsPrivate;

        internal IGuardedValue(bool isPrivate)
        {
            IsPrivate = isPrivate;
        }
    }

    internal class AlternateDecryptorFactory : BinaryRecord
    {
        internal readonly ByteSegment FirstPrime;
        internal readonly ByteSegment SecondPrime;
        internal readonly ByteSegment FirstExponent;
        internal readonly ByteSegment SecondExponent;
        internal readonly ByteSegment Coefficient;

        internal AlternateDecryptorFactory(ByteSegment modulus, ByteSegment exponent, ByteSegment firstPrime, ByteSegment secondPrime,
            ByteSegment firstExponent, ByteSegment secondExponent, ByteSegment coefficient)
            : base(true, modulus, exponent)
        {
            FirstPrime = firstPrime;
            SecondPrime = secondPrime;
            FirstExponent = firstExponent;
            SecondExponent = secondExponent;
            Coefficient = coefficient;
        }

        /// <summary>
        /// Reads, after the leading byte that DecryptStream tests, seven length-prefixed blocks as
        /// BinaryRecord.WriteBlock writes them: modulus, private exponent, the two primes, their
        /// exponents and the coefficient.
        /// </summary>
        internal static new AlternateDecryptorFactory Parse(byte[] data)
        {
            int offset = 1;
            ByteSegment[] parts = new ByteSegment[7];
            try
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    parts[i] = new ByteSegment(1, ReadBlock(data, ref offset));
                }
                return new AlternateDecryptorFactory(parts[0], parts[1], parts[2], parts[3], parts[4], parts[5], parts[6]);
            }
            catch (Exception ex)
            {
                ErrorReporter.LogParseFailure(ex, data, offset, parts);
                throw;
            }
        }
    }
}
