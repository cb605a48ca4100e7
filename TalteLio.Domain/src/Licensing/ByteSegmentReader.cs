/*
 * Prepares byte blocks for a modular-exponentiation transform and runs it with key material held
 * in a BinaryRecord. Initialize must be called first, because ComputeStart, ComputeEnd and
 * GetPaddedBytes all depend on the state it sets: the record cast from the supplied mode, the
 * direction flag, and the bit length of the record's Primary value. Slice wraps input bytes as a
 * ByteSegment, Transform raises that segment to a power modulo the key, and GetPaddedBytes turns
 * the result back into bytes. Every method except the constructor logs its local state through
 * ErrorReporter on failure and then rethrows the original exception.
 */
using System;

using System.Collections.Generic;


namespace Licensing
{
    internal class ByteSegmentReader
    {

        /// <summary>
        /// Key material for Transform, which checks whether it is the AlternateDecryptorFactory
        /// form to decide between the factored path and the direct path.
        /// </summary>
        private BinaryRecord _record;

        private Boolean _encrypting;

        /// <summary>
        /// Bit length of _record.Primary, set once in Initialize; the size calculations read this
        /// value instead of the record.
        /// </summary>
        private Int32 _bitLength;

        public ByteSegmentReader()
        {
        }

        internal void Initialize(Boolean encrypting, CipherMode mode)
        {
            try
            {
                // If mode is not a BinaryRecord, the cast throws before any field is assigned, and
                // the exception is logged and rethrown.
                _record = (BinaryRecord) mode;
                this._encrypting = encrypting;
                _bitLength = _record.Primary.BitLength;
            }
            catch (Exception ex)
            {
                ErrorReporter.LogBlockCopyFailure(ex, this, encrypting, mode);
                throw;
            }
        }

        internal Int32 ComputeStart()
        {
            try
            {
                // Both directions derive a size from the same bit length but with different
                // constants, so the result depends on the flag passed to Initialize.
                if (_encrypting)
                {
                    return (_bitLength - NumericConstants.ReadInt32(14432)) / NumericConstants.ReadInt32(14436);
                }

                return (_bitLength + NumericConstants.ReadInt32(14440)) / NumericConstants.ReadInt32(14444);
            }
            catch (Exception ex)
            {
                ErrorReporter.LogGetFailure(ex, this);
                throw;
            }
        }

        internal Int32 ComputeEnd()
        {
            try
            {
                if (_encrypting)
                {
                    return (_bitLength + NumericConstants.ReadInt32(14448)) / NumericConstants.ReadInt32(14452);
                }

                return (_bitLength - NumericConstants.ReadInt32(14456)) / NumericConstants.ReadInt32(14460);
            }
            catch (Exception ex)
            {
                ErrorReporter.LogGetFailure(ex, this);
                throw;
            }
        }

        internal ByteSegment Slice(Byte[] input, Int32 offset, Int32 length)
        {
            Byte[] block = default;
            ByteSegment segment = default;
            try
            {
                // A whole-array request passes the caller's array on as is. Otherwise only the
                // requested range is copied, and Array.Copy throws if offset plus length runs past
                // the end of input.
                if (offset == 0 && length == input.Length)
                {
                    block = input;
                }
                else
                {
                    block = new Byte[length];
                    Array.Copy(input, offset, block, NumericConstants.ReadInt32(14476), length);
                }

                segment = new ByteSegment(NumericConstants.ReadInt32(14480), block);
                return segment;
            }
            catch (Exception ex)
            {
                ErrorReporter.LogSliceFailure(ex, this, input, offset, length, block, segment);
                throw;
            }
        }

        internal Byte[] GetPaddedBytes(ByteSegment segment)
        {
            Byte[] bytes = default;
            Int32 size = default;
            Byte[] padded = default;
            try
            {
                bytes = segment.ToUnsignedBytes();
                // Only the encrypting direction pads, and decrypting returns the bytes exactly as
                // ToUnsignedBytes produced them.
                if (_encrypting)
                {
                    size = ComputeEnd();
                    if (bytes.Length < size)
                    {
                        padded = new Byte[size];
                        // Copying into the tail left-pads with zero bytes and keeps the numeric
                        // value. For example, 3 bytes padded to a size of 5 become two zero bytes
                        // followed by the original three. Arrays already at or above the size are
                        // returned unchanged and are never truncated.
                        bytes.CopyTo(padded, padded.Length - bytes.Length);
                        bytes = padded;
                    }
                }

                return bytes;
            }
            catch (Exception ex)
            {
                ErrorReporter.LogPaddingFailure(ex, this, segment, bytes, size, padded);
                throw;
            }
        }

        internal ByteSegment Transform(ByteSegment input)
        {
            AlternateDecryptorFactory factorKey = default;
            ByteSegment firstPrime = default, secondPrime = default, firstExponent = default, secondExponent = default, coefficient = default, firstPart = default, secondPart = default, combined = default, result = default;
            try
            {
                // With the factored key form, the exponentiation is done modulo each prime
                // separately and the two parts are then recombined with the Chinese remainder
                // theorem.
                if (_record is AlternateDecryptorFactory)
                {
                    factorKey = (AlternateDecryptorFactory) _record;
                    firstPrime = factorKey.FirstPrime;
                    secondPrime = factorKey.SecondPrime;
                    firstExponent = factorKey.FirstExponent;
                    secondExponent = factorKey.SecondExponent;
                    coefficient = factorKey.Coefficient;
                    // The input is reduced modulo each prime before being raised to that prime's
                    // exponent.
                    firstPart = input.Reduce(firstPrime).PowerModulo(firstExponent, firstPrime);
                    secondPart = input.Reduce(secondPrime).PowerModulo(secondExponent, secondPrime);
                    // These steps compute h = (firstPart − secondPart)·coefficient mod firstPrime,
                    // then result = secondPart + h·secondPrime. Example with primes 5 and 3, parts
                    // 2 and 1, and coefficient 2: h = (2−1)·2 mod 5 = 2, so result = 1 + 2·3 = 7,
                    // which is 2 mod 5 and 1 mod 3.
                    combined = firstPart.Subtract(secondPart);
                    combined = combined.Multiply(coefficient);
                    combined = combined.Remainder(firstPrime);
                    result = combined.Multiply(secondPrime);
                    result = result.Add(secondPart);
                    return result;
                }

                // Otherwise the result is computed directly as input raised to Secondary, modulo
                // Primary.
                return input.PowerModulo(_record.Secondary, _record.Primary);
            }
            catch (Exception ex)
            {
                // Every local is collected for ErrorReporter before the rethrow, including those
                // still at their default because the failure came earlier.
                Object[] state = new Object[NumericConstants.ReadInt32(14484)];
                state[NumericConstants.ReadInt32(14488)] = this;
                state[NumericConstants.ReadInt32(14492)] = input;
                state[NumericConstants.ReadInt32(14496)] = factorKey;
                state[NumericConstants.ReadInt32(14500)] = firstPrime;
                state[NumericConstants.ReadInt32(14504)] = secondPrime;
                state[NumericConstants.ReadInt32(14508)] = firstExponent;
                state[NumericConstants.ReadInt32(14512)] = secondExponent;
                state[NumericConstants.ReadInt32(14516)] = coefficient;
                state[NumericConstants.ReadInt32(14520)] = firstPart;
                state[NumericConstants.ReadInt32(14524)] = secondPart;
                state[NumericConstants.ReadInt32(14528)] = combined;
                state[NumericConstants.ReadInt32(14532)] = result;
                ErrorReporter.LogChangedDataFailure(ex, state);
                throw;
            }
        }
    }
}
