/*
 * Exposes an integer index.
 */
namespace Connecter
{
    public interface IIndexable
    {
        int Index { get; }
    }
}
