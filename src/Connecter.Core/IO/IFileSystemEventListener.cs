using System;

namespace Connecter.IO
{
    /// <summary>
    /// Watches Folder for file system changes; the Filter, Events and Changes settings decide which
    /// changes raise events.
    /// </summary>
    public interface IFileSystemEventListener : IDisposable
    {
        Boolean IsRunning { get; }

        String Folder { get; }

        Boolean IncludeSubfolders { get; }

        String Filter { get; set; }

        FileSystemEvents Events { get; set; }

        FileSystemItemChangeType Changes { get; set; }

        /// <summary>
        /// Sets IsRunning; Stop clears it, and Dispose releases the watcher.
        /// </summary>
        void Start();

        void Stop();

        event FileSystemItemCreatedEventHandler ItemCreated;

        event FileSystemItemDeletedEventHandler ItemDeleted;

        event FileSystemItemChangedEventHandler ItemChanged;
    }
}
