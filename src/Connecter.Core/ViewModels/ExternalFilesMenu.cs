/*
 * Enumerates external-files menu choices: None, Rename, Remove, Copy, Search and EditPath.
 */
namespace Connecter.ViewModels
{
    public enum ExternalFilesMenu
    {
        None,
        Rename,
        Remove,
        Copy,
        Search,
        EditPath
    }
}
