/*
 * How a file relates to a web product: not one of its files, original, outdated or user added.
 */
namespace Connecter.ViewModels
{
    public enum WebProductFileStatus
    {
        NotWebProductFile,
        Original,
        Outdated,
        UserAdded
    }
}
