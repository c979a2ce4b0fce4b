namespace Ixdalin.System2SystemAdapter.S2SAdapterLibrary
{
	using System;
	using System.Text;
	using System.Threading;
	using System.Security.Cryptography;
	using System.Globalization;
	using System.Collections.Generic;
	using System.IO;
	using Ixdalin.System2SystemAdapter.S2SInterfaces;
	using Ixdalin.CalnoTor.Utilities;
	using Ixdalin.CalnoTor.Utilities.PlatformProxies;
	using Ixdalin.CalnoTor.Utilities.Json;

	/// <summary>
	/// Key wrap (aka "key encryption") algorithm implementation.
	/// </summary>
	public class KeyWrapAlgorithm : IKeyWrapper
	{
		#region Public and Private const and readonly declarations

		/// <summary>
		/// The default initial vector used to check computation correctness.
		/// </summary>
		private readonly byte[] m_defaultIV = new byte[] { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };

		/// <summary>
		/// The Key Encryption Key.
		/// If we would allow key of different length, it is important that it satisfies the length conditions for the AES.
		/// </summary>
		private const int KEK_LENGTH = 32;

		/// <summary>
		/// Padding character was choosen to be NULL, because range of characters for base64 encode shouldn't contain the NULL character.
		/// </summary>
		private const char PADDING_CHAR = '\0';

		/// <summary>
		/// Object used for locking
		/// </summary>
		private readonly object m_locker = new();
		
		#endregion

		#region Private readonly variables

		/// <summary>
		/// Key Encryption Key for AES computation with length key.
		/// </summary>
		private readonly byte[] m_kek;

		/// <summary>
		/// Logging service for debug purposes.
		/// </summary>
		private readonly ILogging m_logger;
		
		#endregion

		#region Constructor

		/// <summary>
		/// Creates new instance of algorithm initialized with encryption key and logger.
		/// Encryption key can be obtained with the helper method CreateEncryptionKey from the KeyWrapAlgorithm class.
		/// </summary>
		/// <param name="logger">Logger</param>
		/// <param name="encryptionKey">Encryption key</param>
		public KeyWrapAlgorithm(ILogging logger, string encryptionKey)
		{
			// A whitespace-only key is rejected the same way as a null key.
			if (string.IsNullOrWhiteSpace(encryptionKey))
			{
				throw new ArgumentNullException(nameof(encryptionKey));
			}

			m_logger = logger ?? throw new ArgumentNullException(nameof(logger));

			// Copy encryption key for use as KEK
			byte[] encryptionKeyAsBytes = Encoding.ASCII.GetBytes(encryptionKey);
			m_kek = new byte[KEK_LENGTH];
			// Keys shorter than 32 ASCII bytes are zero-filled and longer ones are cut. For
			// example, a 20-character key gives 20 key bytes plus 12 zeros, and keys that differ
			// only after character 32 wrap identically.
			Array.Copy(encryptionKeyAsBytes, m_kek, Math.Min(encryptionKeyAsBytes.Length, KEK_LENGTH));
		}

		#endregion Constructors

		#region Public methods

		/// <summary>
		/// Pads to a multiple of 8 characters, at least 16, then encodes as UTF-16. For example,
		/// "abc" becomes 16 characters, which is 32 bytes, then 40 wrapped bytes and 56 Base64
		/// characters. Trailing '\0' characters in the input do not survive Unwrap.
		/// </summary>
		public string Wrap(string unsafeText)
		{
			string safeText = null;

			if (unsafeText == null)
			{
				throw new ArgumentNullException("unsafeText");
			}

			// Calls on one instance run one at a time.
			lock (m_locker)
			{
				byte[] plaintext = Encoding.Unicode.GetBytes(Pad(unsafeText));
				safeText = Convert.ToBase64String(WrapKey(plaintext));
			}

			return safeText ?? string.Empty;
		}

		/// <summary>
		/// Only null throws. Bad Base64, a bad length or a failed integrity check all return an
		/// empty string, the same as an empty input.
		/// </summary>
		public string Unwrap(string safeText)
		{
			string unsafeText = null;

			if (safeText == null)
			{
				throw new ArgumentNullException("safeText");
			}

			if (!string.IsNullOrEmpty(safeText))
			{
				lock (m_locker)
				{
					string unpaddedResult = null;
					try
					{
						byte[] inputSafeTextAsBytes = Convert.FromBase64String(safeText);
						// Needs at least the integrity block plus one data block, in whole 8-byte
						// blocks.
						if ((inputSafeTextAsBytes != null) && (inputSafeTextAsBytes.Length >= 2 * 8) && (inputSafeTextAsBytes.Length % 8 == 0))
						{
							byte[] paddedResult = UnwrapKey(inputSafeTextAsBytes);
							unpaddedResult = Encoding.Unicode.GetString(paddedResult);
						}
						else
						{
							m_logger.LogWarning("Input \"{0}\" not in correct format, byte length = {1}", safeText, inputSafeTextAsBytes.Length);
						}
					}
					catch (FormatException)
					{
						// Despite the correctness of the previous conditional, it is possible that base 64 conversion fails.
					}
					catch (CryptographicException)
					{
						// In case the integrity check fails.
					}
					catch (ArgumentOutOfRangeException)
					{
						// In case the input has bad length (not divisible by 8).
					}

					unsafeText = (unpaddedResult != null) ? Unpad(unpaddedResult) : null;
				}
			}

			return unsafeText ?? string.Empty;
		}

		/// <summary>
		/// Blocks the calling thread, retrying every second until both values are non-empty. A
		/// value already obtained is not queried again. Only the first 32 ASCII characters of the
		/// result affect the key.
		/// </summary>
		public static string CreateEncryptionKey(ILogging logger)
		{
			string serialnumber = null;
			string macaddress = null;
			string CreatedEncryptionKey = null;

			SystemServiceProxy ssp = new SystemServiceProxy(logger);

			do
			{
				// Get serialnumber from GetTypePlate and macaddress from SystemInfo
				if (string.IsNullOrEmpty(macaddress))
				{
					SystemInfo si = ssp.GetSystemInfo();
					if (si != null)
					{
						macaddress = si.macAddress;
					}
				}
				if (string.IsNullOrEmpty(serialnumber))
				{
					TypePlate tp = ssp.GetTypePlate();
					if (tp != null)
					{
						serialnumber = tp.serialNumber;
					}
				}

				// If we managed to get both use them to create the encryption key
				if (!string.IsNullOrEmpty(macaddress) && (!string.IsNullOrEmpty(serialnumber)))
				{
					CreatedEncryptionKey = macaddress + serialnumber;
					if (logger != null)
					{
						logger.LogDebug("Service successfully created encryption key");
					}
				}
				else
				{
					if (logger != null)
					{
						logger.LogError("Service startup. Could not get serialnumber from GetTypePlate and/or macaddress from SystemInfo. Sleep 1s to retry");
					}
					Thread.Sleep(1000);
				}
			} while (string.IsNullOrEmpty(CreatedEncryptionKey));

			return CreatedEncryptionKey;
		}
		
		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Six rounds over the n 8-byte blocks, with the counter t running from 1 to 6n. For
		/// example, 32 bytes give n = 4 and t = 1..24. The output is n + 1 blocks, with the
		/// integrity block first.
		/// </summary>
		private byte[] WrapKey(byte[] plaintext)
		{
			//Input
			Block A = new(m_defaultIV);
			Block[] APowerOfI = Block.BytesToBlocks(plaintext);
			long n = APowerOfI.Length;
			Block[] BPowerOfI;

			//Algorithm
			for (long j = 0; j < 6; j++)
			{
				for (long i = 0; i < n; i++)
				{
					long t = n * j + i + 1;
					//The matching between the source code and the origin NIST specification might not be intuitive and easy to comprehend.
					//To learn more about the symbols used within the following wrap process, read the NIST Special Publication SP 800-38F.
					
					BPowerOfI = Encrypt(A.Concat(APowerOfI[i]));
					A = MSB(BPowerOfI);
					APowerOfI[i] = LSB(BPowerOfI);
					// In Wrap, t is XORed after encrypting; in UnwrapKey it must be XORed before
					// decrypting, so the two orders mirror each other.
					A ^= t;
				}
			}

			//Output
			Block[] outBlock = new Block[n + 1];
			outBlock[0] = A;
			for (long k = 1; k <= n; k++)
			{
				outBlock[k] = APowerOfI[k - 1];
			}

			return Block.BlocksToBytes(outBlock);
		}

		/// <summary>
		/// Walks j and i backwards so that t runs from 6n down to 1, exactly undoing WrapKey. A
		/// wrong key or altered data leaves A different from the initial value.
		/// </summary>
		private byte[] UnwrapKey(byte[] ciphertext)
		{
			//Inputs
			Block[] inputBlocks = Block.BytesToBlocks(ciphertext);
			Block A = inputBlocks[0];
			Block[] RPowerOfI = new Block[inputBlocks.Length - 1];
			for (int i = 1; i < inputBlocks.Length; i++)
			{
				RPowerOfI[i - 1] = inputBlocks[i];
			}
			long n = RPowerOfI.Length;
			Block[] A_RI;

			//Algorithm
			for (long j = 5; j >= 0; j--)
			{
				for (long i = n - 1; i >= 0; i--)
				{
					long t = n * j + i + 1;

					//The matching between the source code and the origin NIST specification might not be intuitive and easy to comprehend.
					//To learn more about the symbols used within the following wrap process, read the NIST Special Publication SP 800-38F.
					
					A ^= t;
					A_RI = Decrypt(A.Concat(RPowerOfI[i]));
					A = MSB(A_RI);
					RPowerOfI[i] = LSB(A_RI);
				}
			}

			if (!ArraysAreEqual(m_defaultIV, A.Bytes))
			{
				throw new CryptographicException("IntegrityError");
			}

			//Output
			return Block.BlocksToBytes(RPowerOfI);
		}

		/// <summary>
		/// ECB without padding on one 16-byte input acts as the bare AES block cipher. The result
		/// is split into two 8-byte blocks.
		/// </summary>
		private Block[] Encrypt(byte[] plaintext)
		{
			Block[] ciphertextBlocks = null;
			using (Aes aes = Aes.Create())
			{
				aes.Padding = PaddingMode.None;
				aes.Mode = CipherMode.ECB;
				aes.Key = m_kek;
				byte[] ciphertextBytes = new byte[aes.BlockSize / 8];

				//Encryption begin
				using (MemoryStream ciphertext = new(plaintext))
				using (ICryptoTransform encryptor = aes.CreateEncryptor())
				using (CryptoStream cryptoStream = new(ciphertext, encryptor, CryptoStreamMode.Read))
				{
					cryptoStream.Read(ciphertextBytes, 0, aes.BlockSize / 8);
				}
				//Encryption end
				ciphertextBlocks = Block.BytesToBlocks(ciphertextBytes);
			}

			return ciphertextBlocks;
		}

		private Block[] Decrypt(byte[] ciphertext)
		{
			Block[] plaintextBlocks = null;
			using (Aes aes = Aes.Create())
			{
				aes.Padding = PaddingMode.None;
				aes.Mode = CipherMode.ECB;
				aes.Key = m_kek;
				if (ciphertext == null)
				{
					throw new ArgumentNullException("ciphertext");
				}
				// Anything other than exactly one 16-byte AES block is rejected.
				if (ciphertext.Length != (aes.BlockSize / 8))
				{
					throw new ArgumentOutOfRangeException("ciphertext");
				}
				byte[] plaintextBytes;

				//Decryption begin
				using (MemoryStream plaintext = new())
				{
					using (ICryptoTransform decryptor = aes.CreateDecryptor())
					using (CryptoStream cryptoStream = new(plaintext, decryptor, CryptoStreamMode.Write))
					{
						cryptoStream.Write(ciphertext, 0, aes.BlockSize / 8);
						plaintextBytes = plaintext.ToArray();
					}
				}
				//Decryption end
				plaintextBlocks = Block.BytesToBlocks(plaintextBytes);

			}

			return plaintextBlocks;
		}

		/// <summary>
		/// This is the first 8 bytes of a 16-byte cipher result; LSB is the second 8.
		/// </summary>
		private static Block MSB(Block[] B)
		{
			return B[0];
		}

		private static Block LSB(Block[] B)
		{
			return B[1];
		}

		private static bool ArraysAreEqual(byte[] array1, byte[] array2)
		{
			bool equal = true;

			if (array1.Length != array2.Length)
			{
				equal = false;
			}
			else
			{
				for (int i = 0; equal && (i < array1.Length); i++)
				{
					if (array1[i] != array2[i])
					{
						equal = false;
					}
				}
			}
			
			return equal;
		}

		/// <summary>
		/// Pads the string so that its length is a multiple of 8 characters.
		/// </summary>
		/// <param name="input">The string to pad.</param>
		/// <returns>The padded string.</returns>
		/// <exception cref="ArgumentNullException">input</exception>
		private static string Pad(string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			string paddedInput = input;
			// Inputs shorter than 16 characters always pad to 16. Longer ones round up to the next
			// multiple of 8, so 17 becomes 24.
			if (input.Length < 16)
			{
				paddedInput = input.PadRight(16, PADDING_CHAR);
			}
			else
			{
				int inputLength = input.Length % 8;
				if (inputLength != 0)
				{
					paddedInput = input.PadRight(input.Length + (8 - inputLength), PADDING_CHAR);
				}
			}

			return paddedInput;
		}

		/// <summary>
		/// Removes the padding character from the end of the string.
		/// </summary>
		/// <param name="input">The string to remove the padding character from.</param>
		/// <returns>The unpadded string.</returns>
		/// <exception cref="ArgumentNullException">input</exception>
		private static string Unpad(string input)
		{
			if (input == null)
			{
				throw new ArgumentNullException("input");
			}

			// Removes every trailing '\0', including any that belonged to the original text.
			return input.TrimEnd(PADDING_CHAR);
		}
		#endregion Private methods

		#region Private nested classes
		
		/// <summary>
		/// Block of arbitrary length.
		/// </summary>
		private class Block
		{
			#region Constructors

			/// <summary>
			/// Copies the 8 bytes, so Xor can reverse the copy in place without altering the source
			/// block.
			/// </summary>
			public Block(Block b) : this(b.Bytes) { }

			public Block(byte[] bytes) : this(bytes, 0) { }

			/// <summary>
			/// Every Block holds exactly 8 bytes, taken from the given offset.
			/// </summary>
			private byte[] _b = new byte[8];

			public Block(byte[] bytes, int index)
			{
				if (bytes == null)
				{
					throw new ArgumentNullException("bytes");
				}

				if ((index + 8) > bytes.Length)
				{
					throw new ArgumentException("BufferLengthError", "bytes");
				}

				if (index < 0)
				{
					throw new ArgumentOutOfRangeException("index");
				}

				Array.Copy(bytes, index, _b, 0, 8);
			}
			#endregion Constructors

			#region Public properties

			public byte[] Bytes
			{
				// Returns the internal array itself, so writes through it change the block.
				get { return _b; }
			}

			#endregion Public properties

			#region Public methods
			
			public override string ToString()
			{
				StringBuilder test = new StringBuilder();
				foreach (byte b in _b)
				{
					test.Append(b.ToString("X2", CultureInfo.InvariantCulture));
				}

				return test.ToString();
			}

			public byte[] Concat(Block right)
			{
				if (right == null)
				{
					throw new ArgumentNullException("right");
				}
				byte[] bytes = new byte[16];
				_b.CopyTo(bytes, 0);
				right.Bytes.CopyTo(bytes, 8);

				return bytes;
			}

			public static Block[] BytesToBlocks(byte[] bytes)
			{
				if (bytes == null)
				{
					throw new ArgumentNullException("bytes");
				}
				// An empty array gives an empty block array.
				if ((bytes.Length % 8) != 0)
				{
					throw new ArgumentException("DivisibleBy8Error", "bytes");
				}

				Block[] blocks = new Block[bytes.Length / 8];
				for (int i = 0; i < bytes.Length; i += 8)
				{
					blocks[i / 8] = new Block(bytes, i);
				}

				return blocks;
			}

			public static byte[] BlocksToBytes(Block[] blocks)
			{
				if (blocks == null)
				{
					throw new ArgumentNullException("blocks");
				}

				byte[] bytes = new byte[blocks.Length * 8];
				for (int i = 0; i < blocks.Length; i++)
				{
					blocks[i].Bytes.CopyTo(bytes, i * 8);
				}

				return bytes;
			}

			/// <returns>'left' XOR 'right', where 'right' is big endian and 'left' is little endian.</returns>
			public static Block operator ^(Block left, long right)
			{
				return Xor(left, right);
			}

			/// <returns>'left' XOR 'right', where 'right' is big endian and 'left' is little endian.</returns>
			public static Block Xor(Block left, long right)
			{
				if (left == null)
				{
					throw new ArgumentNullException("left");
				}

				Block newLeft = new Block(left);
				ReverseBytes(newLeft.Bytes);

				Block result = new Block(BitConverter.GetBytes(BitConverter.ToInt64(newLeft.Bytes, 0) ^ right));
				ReverseBytes(result.Bytes);

				return result;
			}

			/// <summary>
			/// Reverses the array in place.
			/// </summary>
			internal static void ReverseBytes(byte[] bytes)
			{
				for (int i = 0; i < (bytes.Length / 2); i++)
				{
					byte temporaryValue = bytes[i];
					bytes[i] = bytes[bytes.Length - 1 - i];
					bytes[bytes.Length - 1 - i] = temporaryValue;
				}
			}
			#endregion Public methods
		}
		#endregion Private nested classes
	}
}
