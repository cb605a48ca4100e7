/*
 * Holds the parts of an RSA private key as IntegerField values and moves them between three byte
 * layouts. ExportFullBlob and ImportPrivateBlob share a sequential layout. The base class's
 * WriteField builds it and ReadField reads it back, in the same eight-field order, so the two
 * methods must change together. ExportPublicBlob writes a header of the same shape followed by
 * only the modulus and exponent. ParseKeyBlob reads a different fixed-offset format whose field
 * sizes follow from a bit length in its header, reverses each field's bytes, and wraps any failure
 * in a CryptographicException.
 */
using System;
using System.Security.Cryptography;

namespace CryptoKeys
{
    internal class RsaPrivateKeyBlob : KeyBlobBase
    {
        /// <summary>
        /// Key parts beyond the modulus and public exponent, which the base class holds; set once
        /// in the constructor and only read afterwards.
        /// </summary>
        private readonly IntegerField privateExponent;
        private readonly IntegerField prime1;
        private readonly IntegerField version;
        private readonly IntegerField exponent1;
        private readonly IntegerField exponent2;
        private readonly IntegerField coefficient;

        /// <summary>
        /// ImportPrivateBlob and ParseKeyBlob pass their fields in this parameter order. The flag
        /// given to the base comes from a table lookup compared with zero, not from any argument.
        /// </summary>
        internal RsaPrivateKeyBlob(IntegerField modulus, IntegerField exponent, IntegerField privateExponent, IntegerField prime1, IntegerField version, IntegerField exponent1, IntegerField exponent2, IntegerField coefficient)
            : base(NumberTable.Get(13696) != 0, modulus, exponent)
        {
            this.privateExponent = privateExponent;
            this.prime1 = prime1;
            this.version = version;
            this.exponent1 = exponent1;
            this.exponent2 = exponent2;
            this.coefficient = coefficient;
        }

        internal byte[] ExportFullBlob()
        {
            // Every part is serialized first so the exact blob size is known before allocation.
            byte[] modulusBytes = Modulus.ToByteArray();
            byte[] exponentBytes = Exponent.ToByteArray();
            byte[] privateExponentBytes = privateExponent.ToByteArray();
            byte[] prime1Bytes = prime1.ToByteArray();
            byte[] versionBytes = version.ToByteArray();
            byte[] exponent1Bytes = exponent1.ToByteArray();
            byte[] exponent2Bytes = exponent2.ToByteArray();
            byte[] coefficientBytes = coefficient.ToByteArray();

            // The size is a fixed amount from NumberTable plus the byte lengths of all eight
            // fields.
            byte[] blob = new byte[NumberTable.Get(13320) + modulusBytes.Length + exponentBytes.Length + privateExponentBytes.Length + prime1Bytes.Length + versionBytes.Length + exponent1Bytes.Length + exponent2Bytes.Length + coefficientBytes.Length];
            blob[NumberTable.Get(13324)] = (byte)NumberTable.Get(13328);
            // BitConverter uses the machine's byte order, so the two version bytes in the header
            // depend on the platform's endianness.
            byte[] header = BitConverter.GetBytes((short)version.Value);
            header.CopyTo(blob, NumberTable.Get(13332));

            // Each WriteField call returns the offset where the next field starts, so the write
            // order here is the read order ImportPrivateBlob depends on.
            int offset = NumberTable.Get(13336);
            offset = WriteField(modulusBytes, blob, offset);
            offset = WriteField(exponentBytes, blob, offset);
            offset = WriteField(privateExponentBytes, blob, offset);
            offset = WriteField(prime1Bytes, blob, offset);
            offset = WriteField(versionBytes, blob, offset);
            offset = WriteField(exponent1Bytes, blob, offset);
            offset = WriteField(exponent2Bytes, blob, offset);
            offset = WriteField(coefficientBytes, blob, offset);
            return blob;
        }

        internal byte[] ExportPublicBlob()
        {
            byte[] modulusBytes = Modulus.ToByteArray();
            byte[] exponentBytes = Exponent.ToByteArray();

            // Sized for only the modulus and exponent, yet the version field still supplies the
            // header's two-byte value.
            byte[] blob = new byte[modulusBytes.Length + exponentBytes.Length + NumberTable.Get(13392)];
            blob[NumberTable.Get(13396)] = (byte)NumberTable.Get(13400);
            byte[] header = BitConverter.GetBytes((short)version.Value);
            header.CopyTo(blob, NumberTable.Get(13404));

            int offset = NumberTable.Get(13408);
            offset = WriteField(modulusBytes, blob, offset);
            offset = WriteField(exponentBytes, blob, offset);
            return blob;
        }

        internal static RsaPrivateKeyBlob ImportPrivateBlob(byte[] blob)
        {
            // Fields come back in the order ExportFullBlob wrote them and go to the constructor in
            // that same order, so the first becomes the modulus and the fifth the version;
            // ReadField advances offset past each one.
            int offset = NumberTable.Get(13412);
            byte[] field1 = ReadField(blob, ref offset);
            byte[] field2 = ReadField(blob, ref offset);
            byte[] field3 = ReadField(blob, ref offset);
            byte[] field4 = ReadField(blob, ref offset);
            byte[] field5 = ReadField(blob, ref offset);
            byte[] field6 = ReadField(blob, ref offset);
            byte[] field7 = ReadField(blob, ref offset);
            byte[] field8 = ReadField(blob, ref offset);

            return new RsaPrivateKeyBlob(
                new IntegerField(NumberTable.Get(13416), field1),
                new IntegerField(NumberTable.Get(13420), field2),
                new IntegerField(NumberTable.Get(13424), field3),
                new IntegerField(NumberTable.Get(13428), field4),
                new IntegerField(NumberTable.Get(13432), field5),
                new IntegerField(NumberTable.Get(13436), field6),
                new IntegerField(NumberTable.Get(13440), field7),
                new IntegerField(NumberTable.Get(13444), field8));
        }

        /// <summary>
        /// Combines four bytes into an int: the byte at offset goes in unshifted and the other
        /// three are shifted by table-given amounts. There is no bounds check, so a short array
        /// throws IndexOutOfRangeException.
        /// </summary>
        private static int ReadInt32(byte[] data, int offset)
        {
            return data[offset + NumberTable.Get(13448)] << NumberTable.Get(13452)
                | data[offset + NumberTable.Get(13456)] << NumberTable.Get(13460)
                | data[offset + NumberTable.Get(13464)] << NumberTable.Get(13468)
                | data[offset];
        }

        /// <summary>
        /// Same combination as ReadInt32 but in unsigned arithmetic, so a set top bit does not make
        /// the value negative before the caller's cast.
        /// </summary>
        private static uint ReadUInt32(byte[] data, int offset)
        {
            return (uint)data[offset + NumberTable.Get(13472)] << NumberTable.Get(13476)
                | (uint)data[offset + NumberTable.Get(13480)] << NumberTable.Get(13484)
                | (uint)data[offset + NumberTable.Get(13488)] << NumberTable.Get(13492)
                | data[offset];
        }

        internal static RsaPrivateKeyBlob ParseKeyBlob(byte[] data, int offset)
        {
            if (data == null)
            {
                throw new ArgumentNullException(StringTable.Get(7430));
            }
            // A negative offset passes this check and fails inside the try block instead, where it
            // is wrapped like any other read error.
            if (offset >= data.Length)
            {
                throw new ArgumentException(StringTable.Get(7439));
            }

            RsaPrivateKeyBlob result;
            try
            {
                // Header check: two bytes must equal table values, the next two must be zero, and
                // a 32-bit value read further on must match another table value.
                if (data[offset] != NumberTable.Get(13508)
                    || data[offset + NumberTable.Get(13512)] != NumberTable.Get(13516)
                    || data[offset + NumberTable.Get(13520)] != 0
                    || data[offset + NumberTable.Get(13524)] != 0
                    || (int)ReadUInt32(data, offset + NumberTable.Get(13528)) != NumberTable.Get(13532))
                {
                    // This exception is itself caught below and rethrown wrapped with a different
                    // message.
                    throw new CryptographicException(StringTable.Get(7476));
                }

                // The bit length read here fixes every later field size.
                int bitLength = ReadInt32(data, offset + NumberTable.Get(13536));

                byte[] exponent = new byte[NumberTable.Get(13540)];
                // The public exponent has a fixed size and position. Its bytes are reversed after
                // copying, as are those of every field below.
                Buffer.BlockCopy(data, offset + NumberTable.Get(13544), exponent, NumberTable.Get(13548), NumberTable.Get(13552));
                Array.Reverse(exponent);

                int position = offset + NumberTable.Get(13556);
                // The modulus and private exponent take modulusLength bytes each. The five fields
                // after the modulus each take halfLength bytes and are read back to back,
                // advancing position.
                int modulusLength = bitLength >> NumberTable.Get(13560);
                byte[] modulus = new byte[modulusLength];
                Buffer.BlockCopy(data, position, modulus, NumberTable.Get(13564), modulusLength);
                Array.Reverse(modulus);
                position += modulusLength;

                int halfLength = modulusLength >> NumberTable.Get(13568);
                byte[] prime1 = new byte[halfLength];
                Buffer.BlockCopy(data, position, prime1, NumberTable.Get(13572), halfLength);
                Array.Reverse(prime1);
                position += halfLength;

                byte[] prime2 = new byte[halfLength];
                Buffer.BlockCopy(data, position, prime2, NumberTable.Get(13576), halfLength);
                Array.Reverse(prime2);
                position += halfLength;

                byte[] exponent1 = new byte[halfLength];
                Buffer.BlockCopy(data, position, exponent1, NumberTable.Get(13580), halfLength);
                Array.Reverse(exponent1);
                position += halfLength;

                byte[] exponent2 = new byte[halfLength];
                Buffer.BlockCopy(data, position, exponent2, NumberTable.Get(13584), halfLength);
                Array.Reverse(exponent2);
                position += halfLength;

                byte[] coefficient = new byte[halfLength];
                Buffer.BlockCopy(data, position, coefficient, NumberTable.Get(13588), halfLength);
                Array.Reverse(coefficient);
                position += halfLength;

                byte[] privateExponent = new byte[modulusLength];
                // Only the private exponent is read conditionally: if the data ends before it, the
                // array stays as allocated instead of causing a throw.
                if (position + modulusLength <= data.Length)
                {
                    Buffer.BlockCopy(data, position, privateExponent, NumberTable.Get(13592), modulusLength);
                    Array.Reverse(privateExponent);
                }

                // The private exponent, read last, is passed third to match the constructor's
                // parameter order.
                result = new RsaPrivateKeyBlob(
                    new IntegerField(NumberTable.Get(13596), modulus),
                    new IntegerField(NumberTable.Get(13600), exponent),
                    new IntegerField(NumberTable.Get(13604), privateExponent),
                    new IntegerField(NumberTable.Get(13608), prime1),
                    new IntegerField(NumberTable.Get(13612), prime2),
                    new IntegerField(NumberTable.Get(13616), exponent1),
                    new IntegerField(NumberTable.Get(13620), exponent2),
                    new IntegerField(NumberTable.Get(13624), coefficient));
            }
            catch (Exception ex)
            {
                // Every failure in the try block surfaces as a CryptographicException with the
                // original as its inner exception. This includes IndexOutOfRangeException or
                // ArgumentException from truncated data and the header-check exception.
                throw new CryptographicException(StringTable.Get(7515), ex);
            }
            return result;
        }

        /// <summary>
        /// Read-only accessors for the fields set in the constructor; each returns the stored
        /// IntegerField itself.
        /// </summary>
        internal IntegerField PrivateExponent
        {
            get { return privateExponent; }
        }

        internal IntegerField Prime1
        {
            get { return prime1; }
        }

        internal IntegerField Version
        {
            get { return version; }
        }

        internal IntegerField Exponent1
        {
            get { return exponent1; }
        }

        internal IntegerField Exponent2
        {
            get { return exponent2; }
        }

        internal IntegerField Coefficient
        {
            get { return coefficient; }
        }
    }
}
