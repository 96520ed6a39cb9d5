/*
 * Creates a listener bound to a full folder path, optionally including subfolders.
 */
namespace Connecter.IO
{
	public interface IFileSystemEventListenerFactory
    {
        IFileSystemEventListener CreateListener(string folderFullPath, bool includeSubfolders);
    }
}
