// The RSA operation on a key held as a CryptoAPI key blob, and the streaming hash CryptoHelper
// fills a fixed-size buffer from.
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace CryptoKeys
{
    internal static class CipherHelper
    {
        /// <summary>data to the private exponent (the MAC is made with the private key); a blob
        /// without the private part throws.</summary>
        internal static byte[] Encrypt(byte[] data, byte[] keyBlob)
        {
            RSAParameters key = Import(keyBlob, true);
            return Transform(data, key.D, key.Modulus);
        }

        /// <summary>data to the public exponent, modulo the key's modulus (the MAC is checked with the
        /// public key).</summary>
        internal static byte[] Decrypt(byte[] data, byte[] keyBlob)
        {
            RSAParameters key = Import(keyBlob, false);
            return Transform(data, key.Exponent, key.Modulus);
        }

        private static RSAParameters Import(byte[] keyBlob, bool includePrivate)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(keyBlob);
                return rsa.ExportParameters(includePrivate);
            }
        }

        private static byte[] Transform(byte[] data, byte[] exponent, byte[] modulus)
        {
            BigInteger result = BigInteger.ModPow(FromBigEndian(data), FromBigEndian(exponent), FromBigEndian(modulus));
            byte[] little = result.ToByteArray();
            int length = little.Length;
            while (length > 1 && little[length - 1] == 0)
            {
                length--;
            }
            byte[] bytes = new byte[modulus.Length];
            for (int i = 0; i < length && i < bytes.Length; i++)
            {
                bytes[bytes.Length - 1 - i] = little[i];
            }
            return bytes;
        }

        private static BigInteger FromBigEndian(byte[] bytes)
        {
            byte[] little = new byte[bytes.Length + 1];
            for (int i = 0; i < bytes.Length; i++)
            {
                little[i] = bytes[bytes.Length - 1 - i];
            }
            return new BigInteger(little);
        }
    }

    internal class BlockHasher
    {
        private readonly MD5 hash = MD5.Create();

        internal void Write(byte[] data, int offset, int count)
        {
            hash.TransformBlock(data, offset, count, null, 0);
        }

        /// <summary>Ends the hash and copies it into output from offset, as far as output has room.</summary>
        internal void GetHash(byte[] output, int offset)
        {
            hash.TransformFinalBlock(new byte[0], 0, 0);
            Array.Copy(hash.Hash, 0, output, offset, Math.Min(hash.Hash.Length, output.Length - offset));
        }
    }
}
