/*
 * Supplies two byte-array encryptors behind IEncryptor, each held as one shared instance that
 * Encryptors also exposes. CurrentOSUserEncryptor hands the work to Windows DPAPI through
 * ProtectedData, so only the same operating-system user can reverse it. Its key serves as extra
 * entropy rather than as a cipher key. RijndaelEncryptor runs a symmetric cipher over a
 * MemoryStream through a CryptoStream, using a RijndaelEncryptionKey that pairs the key with its
 * IV. A fresh RijndaelManaged is built on every call and keeps no state, so Encrypt and Decrypt
 * must be given the same key, IV and zero padding.
 */
using System.Security.Cryptography;
using System;
using System.IO;
using System.Text;
using System.Management;
using System.Linq;

namespace Connecter.Cryptography
{
    /// <summary>
    /// Helper class for getting <see cref="IEncryptor"/> instance to use
    /// </summary>
    public static class Encryptors
    {
        public static RijndaelEncryptor Rijndael = RijndaelEncryptor.Instance;
        public static CurrentOSUserEncryptor CurrentOSUser = CurrentOSUserEncryptor.Instance;
    }

    /// <summary>
    /// provides a <see cref="IEncryptor"/> implementation encrypting with current user of operating system.
    /// </summary>
    public class CurrentOSUserEncryptor : IEncryptor<byte[]>
    {
        #region Singleton

        public static CurrentOSUserEncryptor Instance = new CurrentOSUserEncryptor();

        #endregion

        /// <summary>
        /// The key is the ASCII bytes of the string GuidGenerator returns with its compact format
        /// turned off; Encrypt and Decrypt pass it to DPAPI as optional entropy, so decryption
        /// needs the very same bytes.
        /// </summary>
        public byte[] GenerateEncryptionKey()
        {
            return Encoding.ASCII.GetBytes(GuidGenerator.NewStringGuid(useCompactFormat: false));
        }

        public byte[] Encrypt(byte[] data, byte[] encryptionKey)
        {
            return ProtectedData.Protect(data, encryptionKey, DataProtectionScope.CurrentUser);
        }

        public byte[] Decrypt(byte[] data, byte[] encryptionKey)
        {
            // Throws CryptographicException if the entropy differs from the one used when
            // protecting, or if the data was protected under another user.
            return ProtectedData.Unprotect(data, encryptionKey, DataProtectionScope.CurrentUser);
        }
    }

    /// <summary>
    /// provides a <see cref="IEncryptor"/> implementation using rijndael algorithm.
    /// This algorithm according to NIST is appropriate for usage in "high security" applications.
    /// </summary>
    public class RijndaelEncryptor : IEncryptor<RijndaelEncryptionKey>
    {
        #region Singleton

        public static RijndaelEncryptor Instance = new RijndaelEncryptor();

        #endregion

        /// <summary>
        /// With RijndaelManaged's default sizes this produces a random 32-byte key and a 16-byte IV
        /// matching its 128-bit block.
        /// </summary>
        public RijndaelEncryptionKey GenerateEncryptionKey()
        {
            byte[] iv = null;
            byte[] key = null;
            using (var rijndael = new RijndaelManaged())
            {
                rijndael.Padding = PaddingMode.Zeros;
                rijndael.GenerateIV();
                rijndael.GenerateKey();

                iv = rijndael.IV;
                key = rijndael.Key;
            }

            return new RijndaelEncryptionKey(key, iv);
        }

        public byte[] Encrypt(byte[] data, RijndaelEncryptionKey encryptionKey)
        {
            using (var rijndael = new RijndaelManaged())
            {
                // Must match Decrypt. Zero padding fills the last 16-byte block and is not
                // stripped on decrypt, so 20 bytes of input come back as 32; text read back
                // through DecryptFromBase64String drops the padding's null characters.
                rijndael.Padding = PaddingMode.Zeros;
                rijndael.Key = encryptionKey.Key;
                rijndael.IV = encryptionKey.IV;
                var encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);

                using (var memoryStream = new MemoryStream())
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Write(byte[]) emits the raw bytes with no length prefix. Disposing the
                        // writer disposes the CryptoStream, which flushes the final padded block,
                        // so ToArray must come after this block.
                        using (var writer = new BinaryWriter(cryptoStream))
                        {
                            writer.Write(data);
                        }

                        return memoryStream.ToArray();
                    }
                }
            }
        }

        public byte[] Decrypt(byte[] data, RijndaelEncryptionKey encryptionKey)
        {
            using (var rijndael = new RijndaelManaged())
            {
                rijndael.Padding = PaddingMode.Zeros;
                rijndael.Key = encryptionKey.Key;
                rijndael.IV = encryptionKey.IV;
                var decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);

                using (var memoryStream = new MemoryStream(data))
                {
                    using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        using (var outputMemoryStream = new MemoryStream())
                        {
                            // CopyTo pulls ciphertext through the CryptoStream and writes whole
                            // decrypted blocks, padding included, so 32 bytes of ciphertext give
                            // 32 bytes of output.
                            cryptoStream.CopyTo(outputMemoryStream);

                            return outputMemoryStream.ToArray();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the cipher key and IV together so both travel as one value between Encrypt and
    /// Decrypt; the constructor stores the arrays as passed, without copying them.
    /// </summary>
    public class RijndaelEncryptionKey
    {
        public readonly byte[] Key;
        public readonly byte[] IV;

        public RijndaelEncryptionKey(byte[] key, byte[] iv)
        {
            this.Key = key;
            this.IV = iv;
        }
    }
}
