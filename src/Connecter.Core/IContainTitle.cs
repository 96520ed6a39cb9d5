/*
 * Exposes a text title.
 */
namespace Connecter
{
    public interface IContainTitle
    {
        string Title { get; }
    }
}
