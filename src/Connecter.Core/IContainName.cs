/*
 * Exposes a text name.
 */
namespace Connecter
{
    public interface IContainName
    {
        string Name { get; }
    }
}
