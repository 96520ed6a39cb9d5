/*
 * Disposable watcher over one folder, created by IFileSystemEventListenerFactory. Folder and
 * IncludeSubfolders are read-only, while Filter, Events and Changes can be set. Start and Stop
 * control it, and three events report created, deleted and changed items.
 */
using System;

namespace Connecter.IO
{
	public interface IFileSystemEventListener : IDisposable
    {
        bool IsRunning { get; }

        string Folder { get; }

        bool IncludeSubfolders { get; }

        string Filter { get; set; }

        FileSystemEvents Events { get; set; }

        FileSystemItemChangeType Changes { get; set; }

        void Start();

        void Stop();

        event FileSystemItemCreatedEventHandler ItemCreated;

        event FileSystemItemDeletedEventHandler ItemDeleted;

        event FileSystemItemChangedEventHandler ItemChanged;
	}
}
