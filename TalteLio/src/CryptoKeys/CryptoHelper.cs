/*
 * Hashes text or byte data with SHA-1 or a BlockHasher, and uses those hashes to check or produce
 * key material that carries a MAC handled by CipherHelper under a header. ReadHeaderLength scales
 * a 16-bit header field into a length. VerifyEnvelope decodes storage.Encoded and splits it by
 * that length into material and MAC. VerifyMac hashes the material and compares it with the
 * decrypted MAC, and DeriveKeyBytes runs the same hash steps but encrypts the result. Every method
 * passes its arguments and locals to ExceptionLogger and rethrows the original exception.
 */
using System;
using System.Text;
using System.Security.Cryptography;
namespace CryptoKeys
{
    class CryptoHelper  {
      /// <summary>
      /// When EncodingUtils.IsNullOrEmpty accepts the text, the method returns null instead of a
      /// hash, so callers must handle null. Otherwise the UTF-8 bytes go through the byte-array
      /// overload.
      /// </summary>
      internal static byte[] ComputeHash(string text, uint algorithm) {
        byte[] bytes = default(byte[]);
        try { if (EncodingUtils.IsNullOrEmpty(text)) { return null; } bytes = Encoding.UTF8.GetBytes(text); return ComputeHash(bytes, algorithm); } catch (Exception ex) { ExceptionLogger.Report3(ex, text, algorithm, bytes); throw; }
      }
      /// <summary>
      /// Puts data into a one-slot array so that the parts overload does all the hashing.
      /// </summary>
      internal static byte[] ComputeHash(byte[] data, uint algorithm) {
        byte[][] parts = default(byte[][]), array = default(byte[][]);
        try { array = new byte[NumberTable.Get(12128)][]; array[NumberTable.Get(12132)] = data; parts = array; return ComputeHash(parts, algorithm); } catch (Exception ex) { ExceptionLogger.Report4(ex, data, algorithm, parts, array); throw; }
      }
      /// <summary>
      /// Hashes the parts in order as one stream. If algorithm matches the table constant, SHA-1
      /// takes each part by TransformBlock, and TransformFinalBlock must run before sha1.Hash is
      /// read, or Hash throws. Any other value feeds each part to BlockHasher.Write and has GetHash
      /// fill a fixed-size buffer. A null part throws on part.Length, and an empty parts array
      /// makes the SHA-1 branch throw when it indexes parts.
      /// </summary>
      internal static byte[] ComputeHash(byte[][] parts, uint algorithm) {
        byte[] hash = default(byte[]);
        HashAlgorithm sha1 = default(HashAlgorithm);
        byte[] part = default(byte[]);
        BlockHasher hasher = default(BlockHasher);
        byte[] block = default(byte[]);
        byte[][] items = default(byte[][]);
        int i = default(int);
        try { hash = null; if ((int)algorithm == NumberTable.Get(12136)) { sha1 = SHA1.Create(); items = parts; for (i = NumberTable.Get(12140); i < items.Length; i += NumberTable.Get(12152)) { part = items[i]; sha1.TransformBlock(part, NumberTable.Get(12144), part.Length, part, NumberTable.Get(12148)); } sha1.TransformFinalBlock(parts[NumberTable.Get(12156)], NumberTable.Get(12160), NumberTable.Get(12164)); hash = sha1.Hash; } else { hasher = new BlockHasher(); hash = new byte[NumberTable.Get(12168)]; items = parts; for (i = NumberTable.Get(12172); i < items.Length; i += NumberTable.Get(12180)) { block = items[i]; hasher.Write(block, NumberTable.Get(12176), block.Length); } hasher.GetHash(hash, NumberTable.Get(12184)); } return hash; } catch (Exception ex) { ExceptionLogger.Report9(ex, parts, algorithm, hash, sha1, part, hasher, block, items, i); throw; }
      }
      /// <summary>
      /// Returns true or throws: a failed MAC check raises an Exception and never returns false.
      /// </summary>
      internal static bool VerifyEnvelope(IStateStorage storage, byte[] header) {
        int headerBits = default(int);
        byte[] decoded = default(byte[]);
        char lastChar = default(char);
        int lastIndex = default(int);
        char secondLastChar = default(char);
        int secondLastIndex = default(int);
        FormatException formatError = default(FormatException);
        int materialLength = default(int);
        byte[] material = default(byte[]), mac = default(byte[]);
        bool valid = default(bool);
        // Any FormatException, from Convert or from the padding check, is rethrown as a plain
        // Exception with the original as inner exception. When the text ends with one of two table
        // suffixes, the character just before it must sit in EncodingUtils.Alphabet at an index
        // that is a multiple of a table constant. Material is the first decoded.Length minus
        // headerBits-divided-by-constant bytes, and MAC is the rest. For example, 40 decoded bytes
        // with a quotient of 8 give 32 material bytes and 8 MAC bytes from index 32. A quotient
        // above decoded.Length makes the array size negative and throws. Only verified material
        // reaches storage.SetDecoded.
        try { headerBits = ReadHeaderLength(header); decoded = null; try { if (headerBits == NumberTable.Get(12188)) { decoded = EncodingUtils.GetBytes(storage.Encoded); } else { if (storage.Encoded.EndsWith(StringTable.Get(6690))) { lastChar = storage.Encoded[storage.Encoded.Length - NumberTable.Get(12192)]; lastIndex = EncodingUtils.Alphabet.IndexOf(lastChar); if (lastIndex % NumberTable.Get(12196) != 0) { throw new FormatException(); } } else if (storage.Encoded.EndsWith(StringTable.Get(6405))) { secondLastChar = storage.Encoded[storage.Encoded.Length - NumberTable.Get(12200)]; secondLastIndex = EncodingUtils.Alphabet.IndexOf(secondLastChar); if (secondLastIndex % NumberTable.Get(12204) != 0) { throw new FormatException(); } } decoded = Convert.FromBase64String(storage.Encoded); } } catch (FormatException e) { formatError = e; throw new Exception(StringTable.Get(6695), formatError); } materialLength = decoded.Length - headerBits / NumberTable.Get(12208); material = new byte[materialLength]; Buffer.BlockCopy(decoded, NumberTable.Get(12212), material, NumberTable.Get(12216), materialLength); mac = new byte[decoded.Length - materialLength]; Buffer.BlockCopy(decoded, materialLength, mac, NumberTable.Get(12220), mac.Length); valid = VerifyMac(material, mac, header); if (valid) { storage.SetDecoded(material); } else { throw new Exception(StringTable.Get(6909)); } return valid; } catch (Exception ex) { object[] locals = new object[NumberTable.Get(12224)]; locals[NumberTable.Get(12228)] = storage; locals[NumberTable.Get(12232)] = header; locals[NumberTable.Get(12236)] = headerBits; locals[NumberTable.Get(12240)] = decoded; locals[NumberTable.Get(12244)] = lastChar; locals[NumberTable.Get(12248)] = lastIndex; locals[NumberTable.Get(12252)] = secondLastChar; locals[NumberTable.Get(12256)] = secondLastIndex; locals[NumberTable.Get(12260)] = formatError; locals[NumberTable.Get(12264)] = materialLength; locals[NumberTable.Get(12268)] = material; locals[NumberTable.Get(12272)] = mac; locals[NumberTable.Get(12276)] = valid; ExceptionLogger.ReportArray(ex, locals); throw; }
      }
      /// <summary>
      /// Decrypts mac with the header. Hashes data with the short hash when the header length is at
      /// or below a table constant, and with the full hash otherwise. The compare covers
      /// hash.Length bytes.
      /// </summary>
      internal static bool VerifyMac(byte[] data, byte[] mac, byte[] header) {
        byte[] expected = default(byte[]), hash = default(byte[]);
        int i = default(int);
        bool valid = default(bool);
        // Leading zero bytes are replaced by their index plus a constant, stopping at the first
        // nonzero byte. With constant c, 00 00 7F becomes c, 1+c, 7F. DeriveKeyBytes applies the
        // same rewrite.
        try { expected = CipherHelper.Decrypt(mac, header); hash = null; if (ReadHeaderLength(header) <= NumberTable.Get(12280)) { hash = ComputeShortHash(data); } else { hash = ComputeHash(data, (uint)NumberTable.Get(12284)); } for (i = NumberTable.Get(12288); i < hash.Length; i += NumberTable.Get(12296)) { if (hash[i] != 0) { break; } hash[i] = (byte)(i + NumberTable.Get(12292)); } valid = EncodingUtils.BytesEqual(expected, NumberTable.Get(12300), hash, NumberTable.Get(12304), hash.Length); return valid; } catch (Exception ex) { ExceptionLogger.Report7(ex, data, mac, header, expected, hash, i, valid); throw; }
      }
      /// <summary>
      /// GetNonZeroBytes means no returned byte is ever 0. A negative length throws when the array
      /// is created.
      /// </summary>
      internal static byte[] GenerateRandomBytes(int length) {
        byte[] bytes = default(byte[]);
        RNGCryptoServiceProvider random = default(RNGCryptoServiceProvider);
        try { bytes = new byte[length]; random = new RNGCryptoServiceProvider(); random.GetNonZeroBytes(bytes); return bytes; } catch (Exception ex) { ExceptionLogger.Report3(ex, length, bytes, random); throw; }
      }
      internal static int ReadHeaderLength(byte[] header) {
        // BitConverter reads two bytes in machine byte order as a signed value, so the result can
        // be negative. A header too short for the offset throws.
        try { return BitConverter.ToInt16(header, NumberTable.Get(12308)) * NumberTable.Get(12312); } catch (Exception ex) { ExceptionLogger.Report1(ex, header); throw; }
      }
      /// <summary>
      /// Joins first then second into one Base64 string. A null argument throws on Length.
      /// </summary>
      internal static string ConcatAndEncodeBase64(byte[] first, byte[] second) {
        byte[] combined = default(byte[]);
        try { combined = new byte[first.Length + second.Length]; first.CopyTo(combined, NumberTable.Get(12316)); second.CopyTo(combined, first.Length); return Convert.ToBase64String(combined); } catch (Exception ex) { ExceptionLogger.Report3(ex, first, second, combined); throw; }
      }
      /// <summary>
      /// Same join as ConcatAndEncodeBase64, but encoded by EncodingUtils.EncodeBytes and then
      /// passed through EncodingUtils.Adjust with a table string and count.
      /// </summary>
      internal static string ConcatAndEncodeText(byte[] first, byte[] second) {
        byte[] combined = default(byte[]);
        string text = default(string);
        try { combined = new byte[first.Length + second.Length]; first.CopyTo(combined, NumberTable.Get(12320)); second.CopyTo(combined, first.Length); text = EncodingUtils.EncodeBytes(combined); text = EncodingUtils.Adjust(text, StringTable.Get(1880), NumberTable.Get(12324)); return text; } catch (Exception ex) { ExceptionLogger.Report4(ex, first, second, combined, text); throw; }
      }
      /// <summary>
      /// Takes a full hash and copies strided bytes into a fixed-size array, stopping a table
      /// constant short of the full length. If the loop reaches more slots than shortHash has, it
      /// throws.
      /// </summary>
      static byte[] ComputeShortHash(byte[] data) {
        byte[] fullHash = default(byte[]), shortHash = default(byte[]);
        int target = default(int), i = default(int);
        try { fullHash = ComputeHash(data, (uint)NumberTable.Get(12328)); shortHash = new byte[NumberTable.Get(12332)]; target = NumberTable.Get(12336); for (i = NumberTable.Get(12340); i < fullHash.Length - NumberTable.Get(12352); i += NumberTable.Get(12348)) { shortHash[target] = fullHash[i]; target += NumberTable.Get(12344); } return shortHash; } catch (Exception ex) { ExceptionLogger.Report5(ex, data, fullHash, shortHash, target, i); throw; }
      }
      /// <summary>
      /// Prepares the hash exactly as VerifyMac does (short or full by header length, then the
      /// leading-zero rewrite), then encrypts it with CipherHelper instead of decrypting.
      /// </summary>
      internal static byte[] DeriveKeyBytes(byte[] header, byte[] data) {
        byte[] hash = default(byte[]);
        int i = default(int);
        byte[] key = default(byte[]);
        try { hash = null; if (ReadHeaderLength(header) <= NumberTable.Get(12356)) { hash = ComputeShortHash(data); } else { hash = ComputeHash(data, (uint)NumberTable.Get(12360)); } for (i = NumberTable.Get(12364); i < hash.Length; i += NumberTable.Get(12372)) { if (hash[i] != 0) { break; } hash[i] = (byte)(i + NumberTable.Get(12368)); } key = CipherHelper.Encrypt(hash, header); return key; } catch (Exception ex) { ExceptionLogger.Report5(ex, header, data, hash, i, key); throw; }
      }
      /// <summary>
      /// Imports the blob as an RSA private key and returns only its exported public blob.
      /// </summary>
      internal static byte[] Unwrap(byte[] blob) {
        RsaPrivateKeyBlob key = default(RsaPrivateKeyBlob);
        try { key = RsaPrivateKeyBlob.ImportPrivateBlob(blob); return key.ExportPublicBlob(); } catch (Exception ex) { ExceptionLogger.Report2(ex, blob, key); throw; }
      }
    }
}
