/*
 * Kind of file system entry: Unknown is explicitly zero, Folder is 1 and File is 2.
 */
namespace Connecter.IO
{
    public enum FileSystemItemType
    {
        Unknown = 0,

        Folder,

        File
    }
}
