using System.IO;

namespace Connecter.Cryptography
{
    /// <summary>
    /// Untyped variant that returns the hash through the IHash interface.
    /// </summary>
    public interface IHashGenerator
    {
        HashType HashType { get; }

        IHash GenerateHash(Stream stream);
    }
}
