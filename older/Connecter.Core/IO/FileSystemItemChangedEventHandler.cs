/*
 * Delegate for IFileSystemEventListener.ItemChanged, carrying FileSystemItemChangedEventArgs.
 */
namespace Connecter.IO
{
	public delegate void FileSystemItemChangedEventHandler(object sender, FileSystemItemChangedEventArgs args);
}
