/*
 * Provides two encryptors behind IEncryptor and extension methods that adapt either one to text.
 * One encryptor protects bytes with Windows DPAPI (ProtectedData) for the current user account.
 * The other runs a Rijndael cipher with zero padding under a caller-supplied key and IV. The
 * extensions encode text, encrypt it and Base64 the result, and reverse those steps to decrypt.
 * The same Rijndael key and IV pair, normally from GenerateEncryptionKey, must be used on both
 * sides.
 */
using Connecter.IO;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Security.Cryptography;
using sybelio;

namespace Connecter.Cryptography
{
	public static class Encryptors
	{
		/// <summary>
		/// Aliases for the singletons each encryptor class keeps in its own Instance field.
		/// </summary>
		public static RijndaelEncryptor Rijndael = RijndaelEncryptor.Instance;
		public static CurrentOSUserEncryptor CurrentOSUser = CurrentOSUserEncryptor.Instance;
	}

	public class CurrentOSUserEncryptor : IEncryptor<byte[]>
	{
		public static readonly CurrentOSUserEncryptor Instance = new CurrentOSUserEncryptor();
		
		public byte[] GenerateEncryptionKey()
		{
			// Produces the ASCII bytes of a fresh GUID string; with this class the key acts as
			// DPAPI entropy, and it must be passed unchanged to Decrypt.
			return System.Text.Encoding.ASCII.GetBytes(GuidGenerator.NewStringGuid(false));
		}

		public byte[] Encrypt(byte[] data)
		{
			return this.Encrypt(data, null);
		}

		/// <summary>
		/// Protected output can be unprotected only under the same Windows user account; the
		/// entropy (null in the one-argument overload) must match on Decrypt, or Unprotect throws
		/// CryptographicException.
		/// </summary>
		public byte[] Encrypt(byte[] data, byte[] encryptionKey) // byte[] -> entropy
		{
			return ProtectedData.Protect(data, encryptionKey, DataProtectionScope.CurrentUser);
		}

		public byte[] Decrypt(byte[] data)
		{
			return this.Decrypt(data, null);
		}

		public byte[] Decrypt(byte[] data, byte[] encryptionKey)
		{
			return ProtectedData.Unprotect(data, encryptionKey, DataProtectionScope.CurrentUser);
		}
	}

	// Good to use for Local/Private network communications.
	// For Internet/Public (untrusted networks & for stronger encyption need more keys) keywords to google are:
	//  - asymetric
	//  - crypotgraphic key
	//  - HMAC (Hash-based Message Authentication Code) - used to check whether the data is the same or intact from the time it was sent.
	public class RijndaelEncryptor : IEncryptor<RijndaelEncryptionKey>
	{
		public static readonly RijndaelEncryptor Instance = new RijndaelEncryptor();

		public RijndaelEncryptionKey GenerateEncryptionKey()
		{
			byte[] iv = null;
			byte[] key = null;

			// Each call yields a random key and IV at RijndaelManaged's defaults: a 256-bit key
			// and a 128-bit IV matching the 128-bit block.
			using (var rijndaelAlgorithm = new RijndaelManaged())
			{
				rijndaelAlgorithm.Padding = PaddingMode.Zeros;
				rijndaelAlgorithm.GenerateIV();
				rijndaelAlgorithm.GenerateKey();
				iv = rijndaelAlgorithm.IV;
				key = rijndaelAlgorithm.Key;
			}

			return new RijndaelEncryptionKey(key, iv);
		}

		public byte[] Encrypt(byte[] data, RijndaelEncryptionKey encryptionKey)
		{
			using (var rijndaelAlgorithm = new RijndaelManaged())
			{
				rijndaelAlgorithm.Padding = PaddingMode.Zeros;
				rijndaelAlgorithm.Key = encryptionKey.Key;
				rijndaelAlgorithm.IV = encryptionKey.IV;

				var encryptor = rijndaelAlgorithm.CreateEncryptor(rijndaelAlgorithm.Key, rijndaelAlgorithm.IV);

				using (var ms = new MemoryStream())
				using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
				{
					// Write(byte[]) emits the raw bytes with no length prefix; disposing the
					// writer disposes the CryptoStream, which flushes the final zero-padded block,
					// so ms.ToArray must run after this block (it still works on the closed
					// MemoryStream).
					using (var bw = new BinaryWriter(cs))
					{
						bw.Write(data); // encode the data.
					}
					return ms.ToArray();
				}
			}
		}

		public byte[] Decrypt(byte[] data, RijndaelEncryptionKey encryptionKey)
		{
			using (var rijndaelAlgorithm = new RijndaelManaged())
			{
				rijndaelAlgorithm.Padding = PaddingMode.Zeros;
				rijndaelAlgorithm.Key = encryptionKey.Key;
				rijndaelAlgorithm.IV = encryptionKey.IV;

				var decryptor = rijndaelAlgorithm.CreateDecryptor(rijndaelAlgorithm.Key, rijndaelAlgorithm.IV);

				// Output keeps the padding: 5 input bytes encrypt to one 16-byte block, and
				// decrypting returns all 16 bytes, the last 11 zero, so trailing zeros in the data
				// and padding zeros look alike.
				using (var ms = new MemoryStream(data))
				using (var cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
				using (var decodedMs = new MemoryStream())
				{
					cs.CopyTo(decodedMs);
					return decodedMs.ToArray();
				}
			}
		}
	}

	public class RijndaelEncryptionKey
	{
		public byte[] Key { get; private set; }
		public byte[] IV { get; private set; }

		public RijndaelEncryptionKey(byte[] key, byte[] iv)
		{
			this.Key = key;
			this.IV = iv;
		}
	}

	public static class IEncryptorExtensions
	{
		public static string EncryptToBase64String<TEncryptionKey>(
			this IEncryptor<TEncryptionKey> encryptor,
			string plainText,
			System.Text.Encoding encoding,
			TEncryptionKey encryptionKey)
		{
			// The same encoding must be given to DecryptFromBase64String, or the text won't
			// round-trip.
			var cipherBytes = encryptor.Encrypt(encoding.GetBytes(plainText), encryptionKey);
			var cipherString = Convert.ToBase64String(cipherBytes); // CipherString

			return cipherString;
		}

		public static string DecryptFromBase64String<TEncryptionKey>(
			this IEncryptor<TEncryptionKey> encryptor,
			string cipherText,
			System.Text.Encoding encoding,
			TEncryptionKey encryptionKey)
		{
			var cipherBytes = Convert.FromBase64String(cipherText);
			var plainBytes = encryptor.Decrypt(cipherBytes, encryptionKey);
			// The zeros that pad the Rijndael cipher's last block decode as trailing null characters.
			var plainText = encoding.GetString(plainBytes).TrimEnd('\0'); // PlainString

			return plainText;
		}
	}
}
