/*
 * Delegate for IFileSystemEventListener.ItemCreated, sharing FileSystemChangedEventArgs with
 * deletion.
 */
namespace Connecter.IO
{
    public delegate void FileSystemItemCreatedEventHandler(object sender, FileSystemChangedEventArgs args);
}
