/*
 * Splits a byte array into chunks, runs each chunk through a ByteSegmentReader configured from a
 * passphrase, and joins the outputs into one array. DecryptStream and DecryptBuffer parse the
 * passphrase into a CipherMode, call Initialize, read the chunk size from GetBlockSize, then loop
 * TransformBlocks over the input. The two differ only in the flag they pass to Initialize.
 * GenerateRandomBlock is separate and uses no instance state.
 */
using System;
using System.Collections;
using System.Security.Cryptography;

namespace Licensing
{
	internal class CipherTransformer
	{
		/// <summary>
		/// Created by the first Initialize call and null until then, so GetBlockSize and GetKeySize
		/// throw NullReferenceException if called earlier.
		/// </summary>
		private ByteSegmentReader _aesx;

		public CipherTransformer()
		{
		}

		internal string ResourceText{
			get { return "TalteLio@123"; }
		}

		internal void Initialize(bool useRMCrypto, CipherMode PassPhraseGenerator)
		{
			if (_aesx == null)
			{
				_aesx = new ByteSegmentReader();
			}
			_aesx.Initialize(useRMCrypto, PassPhraseGenerator);
		}

		internal int GetBlockSize()
		{
			return _aesx.ComputeStart();
		}

		internal int GetKeySize()
		{
			return _aesx.ComputeEnd();
		}

		internal byte[] TransformBlocks(byte[] _BytesToEncrypt, int ChunkNumber, int TotalNumberOfChunks)
		{
			if (_aesx == null)
			{
				throw new InvalidOperationException("Initialize has not been called.");
            }
			// Padding is applied to the transformed output, not to the raw slice.
			return _aesx.GetPaddedBytes(_aesx.Transform(_aesx.Slice(_BytesToEncrypt, ChunkNumber, TotalNumberOfChunks)));
		}

		internal static ReferencePair GenerateRandomBlock(int size)
		{
			RangeResolver randPhrase = new RangeResolver();

			randPhrase.Initialize(new RandomSource(new RNGCryptoServiceProvider(), size));
			return randPhrase.Resolve();
		}

		internal static byte[] DecryptStream (byte[] _BytesToEncrypt, byte[] _PassPhrase)
		{
			CipherTransformer a = new CipherTransformer();
			CipherMode pi = null;
			// The first byte selects the parser: zero means BinaryRecord, and any other value
			// means AlternateDecryptorFactory. An empty passphrase throws IndexOutOfRangeException
			// here.
			if (_PassPhrase[0] == 0)
			{
				pi = BinaryRecord.Parse(_PassPhrase);
			}
			else
			{
				pi = AlternateDecryptorFactory.Parse(_PassPhrase);
			}
			a.Initialize(true, pi);
			// The block size caps each chunk. For example, 100 input bytes with a block size of 40
			// give chunks at offsets 0, 40 and 80 with lengths 40, 40 and 20. Empty input skips
			// the loop and returns an empty array.
			int MaxDataBytesPerChunk = a.GetBlockSize();

			// break this message up into blocks small enough for the encryption algo.
			ArrayList bytes = new ArrayList();
			for (int chunkNumber = 0; chunkNumber < _BytesToEncrypt.Length; chunkNumber += MaxDataBytesPerChunk)
			{
				int DataBytesPerChunk =
					Math.Min(MaxDataBytesPerChunk, _BytesToEncrypt.Length - chunkNumber);

				bytes.AddRange(a.TransformBlocks(_BytesToEncrypt, chunkNumber, DataBytesPerChunk));
			}

			// The ArrayList holds boxed bytes, and ToArray with typeof(byte) unboxes them back
			// into a byte[].
			return (byte[])bytes.ToArray(typeof(byte));
		}

		internal static byte[] DecryptBuffer(byte[] _BytesToDecrypt, byte[] _PassPhrase)
		{
			CipherTransformer a = new CipherTransformer();
            CipherMode pi = null;
            if (_PassPhrase[0] == 0)
            {
                pi = BinaryRecord.Parse(_PassPhrase);
            }
            else
            {
                pi = AlternateDecryptorFactory.Parse(_PassPhrase);
            }
            // Same steps as DecryptStream, except that the reader is initialized with false.
            a.Initialize(false, pi);
			int MaxDataBytesPerChunk = a.GetBlockSize();

			// break message into blocks..
            ArrayList bytes = new ArrayList();
			for (int chunkNumber = 0;
				chunkNumber < _BytesToDecrypt.Length;
				chunkNumber += MaxDataBytesPerChunk)
			{
				int DataBytesPerChunk =
					Math.Min(MaxDataBytesPerChunk, _BytesToDecrypt.Length - chunkNumber);

				bytes.AddRange(a.TransformBlocks(_BytesToDecrypt, chunkNumber, DataBytesPerChunk));
			}
			return (byte[])bytes.ToArray(typeof(byte));
        }
	}
}
