using System.IO;

namespace Connecter.Cryptography
{
    /// <summary>
    /// Typed variant of IHashGenerator that returns the concrete hash type.
    /// </summary>
    public interface IHashGenerator<THash> where THash : IHash
    {
        HashType HashType { get; }

        THash GenerateHash(Stream stream);
    }
}
