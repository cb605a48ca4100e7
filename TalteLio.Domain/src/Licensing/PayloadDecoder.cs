using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using System.Threading;

namespace Licensing
{
	/// <summary>
	/// Decodes an embedded payload. Header: one inverted flags byte, two ignored bytes, then
	/// optional DES and Deflate stages chosen by flag bits.
	/// </summary>
	internal class PayloadDecoder
	{
		/// <summary>
		/// Serializes use of the shared static buffers below. Without it, concurrent decodes would
		/// overwrite each other's output.
		/// </summary>
		private static readonly object syncRoot;

		private static readonly int decryptedCapacity;

		private static readonly int inflatedCapacity;

		private static readonly MemoryStream decryptedBuffer;

		private static readonly MemoryStream inflatedBuffer;

		private static readonly byte payloadMarker;

		static PayloadDecoder()
		{
			decryptedBuffer = null;
			inflatedBuffer = null;
			decryptedCapacity = int.MaxValue;
			inflatedCapacity = int.MinValue;
			decryptedBuffer = new MemoryStream(0);
			inflatedBuffer = new MemoryStream(0);
			syncRoot = new object();
		}

		public PayloadDecoder()
		{
		}

		/// <summary>
		/// Returns the text before the first comma of the full name, or the whole full name when it
		/// has no comma.
		/// </summary>
		private static string GetAssemblyShortName(Assembly assembly)
		{
			string name = null;
			int separator = 0;
			try
			{
				name = assembly.FullName;
				separator = name.IndexOf(',');
				if (separator >= 0)
				{
					name = name.Substring(0, separator);
				}
				return name;
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, assembly, name, separator);
				throw;
			}
		}

		/// <summary>
		/// Returns the 8-byte public key token from the full name, or null when the name has no
		/// token, the token is "null", or parsing fails.
		/// </summary>
		private static byte[] GetPublicKeyToken(Assembly assembly)
		{
			string fullName = null;
			int index = 0;
			string hex = null;
			long value = 0L;
			byte[] bytes = null;
			byte[] result = null;
			try
			{
				try
				{
					fullName = assembly.FullName;
					index = fullName.IndexOf("PublicKeyToken=");
					if (index < 0)
					{
						index = fullName.IndexOf("publickeytoken=");
					}
					if (index < 0)
					{
						result = null;
						return result;
					}
					// 15 is the length of "PublicKeyToken=".
					index += 15;
					// An unsigned assembly shows "PublicKeyToken=null", so it has no token to use.
					if (fullName[index] == 'n' || fullName[index] == 'N')
					{
						result = null;
						return result;
					}
					hex = fullName.Substring(index, 16);
					// Example: "0123456789abcdef" parses to 0x0123456789ABCDEF. GetBytes yields
					// little-endian bytes, so the reverse restores 01 23 45 67 89 AB CD EF in text
					// order.
					value = long.Parse(hex, NumberStyles.HexNumber);
					bytes = BitConverter.GetBytes(value);
					Array.Reverse(bytes);
					result = bytes;
					return result;
				}
				catch
				{
				}
				return null;
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, assembly, fullName, index, hex, value, bytes, result);
				throw;
			}
		}

		/// <summary>
		/// Holds syncRoot for the whole decode because DecodeStreamCore writes into the static
		/// buffers.
		/// </summary>
		internal static byte[] DecodePayloadSynchronized(Stream input)
		{
			byte[] result = null;
			object lockObject = null;
			try
			{
				Monitor.Enter(lockObject = syncRoot);
				try
				{
					// The tag passed here is used only in error reports.
					result = DecodeStreamCore(97L, input);
				}
				finally
				{
					Monitor.Exit(lockObject);
				}
				return result;
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, input, result, lockObject);
				throw;
			}
		}

		/// <summary>
		/// Falls back to an unlocked decode when the host forbids Monitor use and
		/// HostProtectionException is thrown.
		/// </summary>
		internal static byte[] DecodePayloadSafe(long tag, Stream input)
		{
			byte[] result = null;
			try
			{
				try
				{
					result = DecodePayloadSynchronized(input);
				}
				catch (HostProtectionException)
				{
					result = DecodeStreamCore(97L, input);
				}
				return result;
			}
			catch (Exception ex)
			{
				ErrorReporter.Report(ex, tag, input, result);
				throw;
			}
		}

		/// <summary>
		/// Reads input from its current position. The result is a copy taken from the shared
		/// buffers, so callers may keep it after the next decode.
		/// </summary>
		internal static byte[] DecodeStreamCore(long tag, Stream input)
		{
			Stream source = null;
			MemoryStream output = null;
			ushort flags = 0;
			int headerIndex = 0;
			DESCryptoServiceProvider des = null;
			byte[] iv = null;
			byte[] key = null;
			bool keyIsEmpty = false;
			byte keyByte = 0;
			ICryptoTransform decryptor = null;
			int blockSize = 0;
			byte[] outputBlock = null;
			byte[] inputBlock = null;
			int position = 0;
			int transformed = 0;
			byte[] finalBlock = null;
			DeflateStream inflater = null;
			int chunkSize = 0;
			int bytesRead = 0;
			byte[] chunk = null;
			byte[] remainder = null;
			byte[] keyBytes = null;
			int keyIndex = 0;
			try
			{
				source = input;
				output = null;
				// The flags byte is stored inverted. Only bit 2 (DES) and bit 8 (Deflate) are
				// tested.
				flags = (ushort)input.ReadByte();
				flags = (ushort)~flags;
				for (headerIndex = 1; headerIndex < 3; headerIndex++)
				{
					input.ReadByte();
				}
				if ((flags & 2) != 0)
				{
					des = new DESCryptoServiceProvider();
					iv = new byte[8];
					// An 8-byte IV comes first, then an 8-byte key.
					input.Read(iv, 0, 8);
					des.IV = iv;
					key = new byte[8];
					input.Read(key, 0, 8);
					keyIsEmpty = true;
					keyBytes = key;
					for (keyIndex = 0; keyIndex < keyBytes.Length; keyIndex++)
					{
						keyByte = keyBytes[keyIndex];
						if (keyByte != 0)
						{
							keyIsEmpty = false;
							break;
						}
					}
					// An all-zero key stands for the executing assembly's public key token.
					if (keyIsEmpty)
					{
						key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
					}
					des.Key = key;
					if (decryptedBuffer == null)
					{
						if (decryptedCapacity == int.MaxValue)
						{
							decryptedBuffer.Capacity = (int)input.Length;
						}
						else
						{
							decryptedBuffer.Capacity = decryptedCapacity;
						}
					}
					// Rewinds the buffer so each decode writes from the start.
					decryptedBuffer.Position = 0L;
					decryptor = des.CreateDecryptor();
					blockSize = decryptor.InputBlockSize;
					outputBlock = new byte[decryptor.OutputBlockSize];
					inputBlock = new byte[decryptor.InputBlockSize];
					position = (int)input.Position;
					// The strict less-than always leaves the last block, even a full one, for
					// TransformFinalBlock, which removes the padding.
					while (position + blockSize < input.Length)
					{
						input.Read(inputBlock, 0, blockSize);
						transformed = decryptor.TransformBlock(inputBlock, 0, blockSize, outputBlock, 0);
						decryptedBuffer.Write(outputBlock, 0, transformed);
						position += blockSize;
					}
					input.Read(inputBlock, 0, (int)(input.Length - position));
					// Passes only the bytes left after the loop. An empty remainder still
					// finalizes the decryptor.
					finalBlock = decryptor.TransformFinalBlock(inputBlock, 0, (int)(input.Length - position));
					decryptedBuffer.Write(finalBlock, 0, finalBlock.Length);
					// The Deflate stage, if present, reads the decrypted bytes instead of the raw
					// input.
					source = decryptedBuffer;
					source.Position = 0L;
					output = decryptedBuffer;
				}
				if ((flags & 8) != 0)
				{
					try
					{
						if (inflatedBuffer == null)
						{
							if (inflatedCapacity == int.MinValue)
							{
								inflatedBuffer.Capacity = (int)source.Length * 2;
							}
							else
							{
								inflatedBuffer.Capacity = inflatedCapacity;
							}
						}
						inflatedBuffer.Position = 0L;
						// Reads from the decrypted buffer when bit 2 was set, otherwise from the
						// raw input.
						inflater = new DeflateStream(source, CompressionMode.Decompress);
						chunkSize = 1000;
						chunk = new byte[chunkSize];
						do
						{
							bytesRead = inflater.Read(chunk, 0, chunkSize);
							if (bytesRead > 0)
							{
								inflatedBuffer.Write(chunk, 0, bytesRead);
							}
						}
						while (bytesRead >= chunkSize);
						output = inflatedBuffer;
					}
					catch (Exception)
					{
					}
				}
				if (output != null)
				{
					return output.ToArray();
				}
				// With no stage applied, returns the raw bytes after the three header bytes.
				remainder = new byte[input.Length - input.Position];
				input.Read(remainder, 0, remainder.Length);
				return remainder;
			}
			catch (Exception ex)
			{
				// Every local is reported with the exception before it is rethrown, so the stack
				// trace is kept.
				object[] details = new object[]
				{
					tag, input, source, output, flags, headerIndex, des, iv, key, keyIsEmpty,
					keyByte, decryptor, blockSize, outputBlock, inputBlock, position, transformed, finalBlock, inflater, chunkSize,
					bytesRead, chunk, remainder, keyBytes, keyIndex
				};
				ErrorReporter.Report(ex, details);
				throw;
			}
		}
	}
}
