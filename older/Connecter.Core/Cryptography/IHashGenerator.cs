/*
 * Two contracts that read a stream and produce a hash: the generic one returns a specific IHash
 * type, and the non-generic one returns IHash.
 */
using System.IO;

namespace Connecter.Cryptography
{
	public interface IHashGenerator<THash>
        where THash : IHash
    {
        HashType HashType { get; }

        THash GenerateHash(Stream stream);
    }

    public interface IHashGenerator
	{
		HashType HashType { get; }

		IHash GenerateHash(Stream stream);
	}
}
