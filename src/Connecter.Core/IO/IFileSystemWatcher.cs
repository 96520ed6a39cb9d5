/*
 * Describes a watcher over one folder, optionally including subfolders, that raises events for
 * created, deleted and changed items and for errors.
 */
using System;

namespace Connecter.IO {
    public interface IFileSystemWatcher {
        string Folder { get; }
        bool IncludeSubfolders { get; }
        event FileSystemItemCreatedEventHandler ItemCreated;
        event FileSystemItemDeletedEventHandler ItemDeleted;
        event FileSystemItemChangedEventHandler ItemChanged;
        event EventHandler ErrorOccured;
        void Start();
        void Dispose();
    }
}
