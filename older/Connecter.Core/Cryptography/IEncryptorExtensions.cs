using System;
using System.Text;

namespace Connecter.Cryptography
{
    /// <summary>
    /// Extension class for string data encryption via <see cref="IEncryptor"/> using Base64String conversion
    /// </summary>
    public static class IEncryptorExtensions
    {
        /// <summary>
        /// The same encoding and key must be passed to DecryptFromBase64String to get the text
        /// back.
        /// </summary>
        public static string EncryptToBase64String<TEncryptionKey>(this IEncryptor<TEncryptionKey> encryptor, string plainText, Encoding encoding, TEncryptionKey encryptionKey)
        {
            return Convert.ToBase64String(encryptor.Encrypt(encoding.GetBytes(plainText), encryptionKey));
        }

        public static string DecryptFromBase64String<TEncryptionKey>(this IEncryptor<TEncryptionKey> encryptor, string cipherText, Encoding encoding, TEncryptionKey encryptionKey)
        {
            // Throws FormatException if cipherText is not valid Base64; the decrypted bytes are
            // then decoded with the given encoding. The zeros that pad the Rijndael cipher's last
            // block decode as trailing null characters, which are dropped.
            return encoding.GetString(encryptor.Decrypt(Convert.FromBase64String(cipherText), encryptionKey)).TrimEnd('\0');
        }
    }
}
