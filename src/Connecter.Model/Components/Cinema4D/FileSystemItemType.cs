/*
 * Internal two-value enum telling file entries apart from folder entries.
 */
namespace Connecter.Model.Components.Cinema4D
{
    internal enum FileSystemItemType
    {
        File,
        Folder
    }
}
