/*
 * Delegate for IFileSystemEventListener.ItemDeleted, using the same FileSystemChangedEventArgs as
 * creation.
 */
namespace Connecter.IO
{
    public delegate void FileSystemItemDeletedEventHandler(object sender, FileSystemChangedEventArgs args);
}
