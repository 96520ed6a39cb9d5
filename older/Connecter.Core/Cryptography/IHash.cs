/*
 * A computed hash that reports its HashType and gives a string form through ToString.
 */
namespace Connecter.Cryptography
{
	public interface IHash
    {
        HashType Type { get; }

        string ToString();
    }
}
