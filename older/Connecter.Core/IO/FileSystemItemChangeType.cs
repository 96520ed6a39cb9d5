/*
 * Kinds of item change as sequential values 1 to 3, not bits; 1|2 equals LastWriteTime.
 */
namespace Connecter.IO
{
    public enum FileSystemItemChangeType
    {
        Name = 1,
        ParentFolderName = 2,
        LastWriteTime = 3
    }
}
