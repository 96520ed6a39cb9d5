/*
 * Tells whether a file system entry is a file or a folder.
 */
namespace Connecter.Model
{
    enum FileSystemItemType
    {
        File,
        Folder,
    }
}
