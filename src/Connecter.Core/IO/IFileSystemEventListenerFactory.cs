namespace Connecter.IO
{
    /// <summary>
    /// Creates a listener for one folder; the folder and subfolder choice are fixed for its
    /// lifetime.
    /// </summary>
    public interface IFileSystemEventListenerFactory
    {
        IFileSystemEventListener CreateListener(string folderFullPath, bool includeSubfolders);
    }
}
