using System;

namespace Connecter.Cryptography
{
    /// <summary>
    /// Symmetric contract: Decrypt needs the same key instance type that Encrypt used.
    /// </summary>
    public interface IEncryptor<TEncryptionKey>
    {
        TEncryptionKey GenerateEncryptionKey();

        Byte[] Encrypt(Byte[] data, TEncryptionKey encryptionKey);

        Byte[] Decrypt(Byte[] data, TEncryptionKey encryptionKey);
    }
}
