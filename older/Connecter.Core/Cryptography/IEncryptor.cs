/*
 * Generic encryption contract: a key from GenerateEncryptionKey is passed to Encrypt and Decrypt
 * on byte arrays.
 */
namespace Connecter.Cryptography
{
	public interface IEncryptor<TEncryptionKey>
    {
        TEncryptionKey GenerateEncryptionKey();

        byte[] Encrypt(byte[] data, TEncryptionKey encryptionKey);

        byte[] Decrypt(byte[] data, TEncryptionKey encryptionKey);
    }
}
