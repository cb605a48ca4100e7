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
        /// The private key with its prime factors; its record layout (offsets, signs) is in the
        /// hidden table, which is not shipped, so it cannot be read.
        /// </summary>
        internal static new AlternateDecryptorFactory Parse(byte[] data)
        {
            throw new InvalidOperationException("The private key layout is not available: its table is not shipped.");
        }
    }
}
