/*
 * Watches a folder, and optionally its subfolders, through two wrappers: one for folders and one
 * for files. Each wrapper holds two System.IO watchers, one for create/delete/rename and one for
 * last-write changes. The wrappers' events are re-raised here with this object as sender. Start
 * must run before any events arrive, and Dispose tears the wrappers down. When a wrapper reports
 * an error, a reset is queued on a shared task factory; it rebuilds both wrappers, raises
 * ErrorOccured and logs only the first error per instance.
 */
using System;
using System.Collections.Immutable;
using System.IO;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.IO
{
    internal class FileSystemWatcherEx : IFileSystemWatcher
    {
        private readonly IFileSystem mFileSystem;

        /// <summary>
        /// The current wrappers. The field is replaced as a whole, never changed in place, so the
        /// error handler can test whether a sender still belongs to the live set.
        /// </summary>
        private ImmutableArray<SystemIoFileSystemWatcherWrapper> mWatchers;
        /// <summary>
        /// Later errors still reset the watchers and raise ErrorOccured, but only the first is
        /// logged.
        /// </summary>
        private bool mHasLoggedError = false;

        public event FileSystemItemCreatedEventHandler ItemCreated;
        public event FileSystemItemDeletedEventHandler ItemDeleted;
        public event FileSystemItemChangedEventHandler ItemChanged;
        public event EventHandler ErrorOccured;

        public string Folder { get; private set; }
        public bool IncludeSubfolders { get; private set; }

        public FileSystemWatcherEx(IFileSystem fileSystem, string folderPath, bool includeSubfolders)
        {
            mFileSystem = fileSystem;
            Folder = folderPath;
            IncludeSubfolders = includeSubfolders;
            // Starting empty rather than default lets DisposeWatchers read Length before Start,
            // since Length on a default ImmutableArray throws.
            mWatchers = ImmutableArray<SystemIoFileSystemWatcherWrapper>.Empty;
        }

        /// <summary>
        /// Can be called again; each call replaces the wrappers with fresh ones.
        /// </summary>
        public void Start()
        {
            ResetWatchers();
        }

        public void Dispose()
        {
            DisposeWatchers();
        }

        private void ResetWatchers()
        {
            // The old wrappers go first so they cannot keep raising into the same handlers
            // alongside the new ones and duplicate events.
            DisposeWatchers();

            var dirWatcher = CreateWatcherWrapper(FileSystemItemType.Folder);
            var fileWatcher = CreateWatcherWrapper(FileSystemItemType.File);

            // The new set is stored before the watchers start, so an error raised right after
            // starting passes the membership check in the error handler.
            mWatchers = ImmutableArray.CreateRange(new[]
            {
                dirWatcher,
                fileWatcher
            });

            foreach (var watcher in mWatchers)
            {
                watcher.Start();
            }
        }
        private void DisposeWatchers()
        {
            if (mWatchers.Length == 0)
            {
                return;
            }
            // The field is cleared before disposing, so errors from wrappers being torn down fail
            // the membership check and trigger no further reset.
            var watchers = mWatchers;
            mWatchers = ImmutableArray<SystemIoFileSystemWatcherWrapper>.Empty;

            foreach (var watcher in watchers)
            {
                watcher.Dispose();
            }
        }

        /// <summary>
        /// Both wrappers feed the same outer handlers; the item type in the event args tells folder
        /// events from file events.
        /// </summary>
        private SystemIoFileSystemWatcherWrapper CreateWatcherWrapper(FileSystemItemType itemType)
        {
            var result = new SystemIoFileSystemWatcherWrapper(mFileSystem, Folder, IncludeSubfolders, itemType);
            result.ItemCreated += OnWatcherItemCreatedEventHandler;
            result.ItemChanged += OnWatcherItemChangedEventHandler;
            result.ItemDeleted += OnWatcherItemDeletedEventHandler;
            result.Errored += OnWatcherErroredEventHandler;
            return result;
        }
        
        /// <summary>
        /// Forwards the args unchanged, with this object as sender in place of the wrapper.
        /// </summary>
        private void OnWatcherItemCreatedEventHandler(object sender, FileSystemChangedEventArgs args)
        {
            var handler = ItemCreated;
            handler?.Invoke(this, args);
        }
        private void OnWatcherItemChangedEventHandler(object sender, FileSystemItemChangedEventArgs args)
        {
            var handler = ItemChanged;
            handler?.Invoke(this, args);
        }
        private void OnWatcherItemDeletedEventHandler(object sender, FileSystemChangedEventArgs args)
        {
            var handler = ItemDeleted;
            handler?.Invoke(this, args);
        }
        /// <summary>
        /// Static, so one task factory, created with a limit of 1, is shared by every instance for
        /// its resets.
        /// </summary>
        private static LimitedConcurrencyLevelTaskFactory msTaskFactory = new LimitedConcurrencyLevelTaskFactory(1);
        private void OnWatcherErroredEventHandler(object sender, Exception e)
        {
            // The reset runs as a task rather than inside the watcher's error callback. A failure
            // inside the task is logged separately from the monitoring error.
            msTaskFactory.StartNew(() =>
            {
                // One fault can make several watchers report an error. After the first reset
                // replaces mWatchers, errors from the old wrappers are dropped, so one fault
                // yields one reset.
                if (!mWatchers.Contains((SystemIoFileSystemWatcherWrapper) sender))
                {
                    return;
                }

                // Resetting before raising ErrorOccured means listeners already have running
                // watchers when they react.
                ResetWatchers();
                var handler = ErrorOccured;
                handler?.Invoke(this, EventArgs.Empty);
                if (!mHasLoggedError)
                {
                    mHasLoggedError = true;
                    sybelio.Diagnostics.Log.Error(e, "Error while monitoring fileSystem");
                }
            }).ContinueOnDefaultContext().OnError(ex => sybelio.Diagnostics.Log.Error(ex, "Error while resetting watchers"));
        }

        /// <summary>
        /// Covers one item type. The name watcher reports creates, deletes and renames; the second
        /// watcher reports last-write changes.
        /// </summary>
        private class SystemIoFileSystemWatcherWrapper
        {
            private readonly IFileSystem mFileSystem;
            private readonly FileSystemItemType mItemType;
            private readonly FileSystemWatcher mWatcher;
            private readonly FileSystemWatcher mLastWriteTimeChangedWatcher;
            
            public event FileSystemItemCreatedEventHandler ItemCreated;
            public event FileSystemItemDeletedEventHandler ItemDeleted;
            public event FileSystemItemChangedEventHandler ItemChanged;
            public event EventHandler<Exception> Errored;

            public SystemIoFileSystemWatcherWrapper(IFileSystem fileSystem, string folderPath, bool includeSubdirectories, FileSystemItemType itemType)
            {
                mItemType = itemType;
                mFileSystem = fileSystem;
                mLastWriteTimeChangedWatcher = new FileSystemWatcher();
                mLastWriteTimeChangedWatcher.NotifyFilter = NotifyFilters.LastWrite;
                mLastWriteTimeChangedWatcher.Path = folderPath;
                mLastWriteTimeChangedWatcher.IncludeSubdirectories = includeSubdirectories;
                // Larger than the default 8 KB buffer. If it still overflows, Error fires and the
                // outer class rebuilds the wrappers.
                mLastWriteTimeChangedWatcher.InternalBufferSize = 65536;
                mLastWriteTimeChangedWatcher.Changed += OnLastWriteTimeWatcherChangedEventHandler;
                mLastWriteTimeChangedWatcher.Error += OnWatcherErrorEventHandler;

                mWatcher = new FileSystemWatcher();
                mWatcher.Path = folderPath;
                mWatcher.IncludeSubdirectories = includeSubdirectories;
                // The name filter limits this watcher to name changes of its own item type, so the
                // file wrapper never reports folder creates or deletes.
                mWatcher.NotifyFilter = mItemType == FileSystemItemType.File ? NotifyFilters.FileName : NotifyFilters.DirectoryName;
                mWatcher.InternalBufferSize = 65536;
                mWatcher.Created += OnWatcherCreatedEventHandler;
                mWatcher.Deleted += OnWatcherWatcherDeletedEventHandler;
                mWatcher.Renamed += OnWatcherWatcherRenamedEventHandler;
                mWatcher.Error += OnWatcherErrorEventHandler;
            }

            public void Start()
            {
                // Until this point neither watcher raises events.
                mWatcher.EnableRaisingEvents = true;
                mLastWriteTimeChangedWatcher.EnableRaisingEvents = true;
            }
            public void Dispose()
            {
                // Event raising stops before the handlers are detached and the watchers disposed,
                // so no callback reaches a half-disposed wrapper.
                mWatcher.EnableRaisingEvents = false;
                mLastWriteTimeChangedWatcher.EnableRaisingEvents = false;
                mWatcher.Created -= OnWatcherCreatedEventHandler;
                mWatcher.Deleted -= OnWatcherWatcherDeletedEventHandler;
                mWatcher.Renamed -= OnWatcherWatcherRenamedEventHandler;
                mWatcher.Error -= OnWatcherErrorEventHandler;
                mWatcher.Dispose();
                mLastWriteTimeChangedWatcher.Changed -= OnLastWriteTimeWatcherChangedEventHandler;
                mLastWriteTimeChangedWatcher.Error -= OnWatcherErrorEventHandler;
                mLastWriteTimeChangedWatcher.Dispose();
            }

            private void OnWatcherCreatedEventHandler(object sender, FileSystemEventArgs e)
            {
                var handler = ItemCreated;
                handler?.Invoke(this, new FileSystemChangedEventArgs(FileSystemEvents.Created, e.FullPath, e.Name, mItemType));
            }
            private void OnWatcherWatcherDeletedEventHandler(object sender, FileSystemEventArgs e)
            {
                var handler = ItemDeleted;
                handler?.Invoke(this, new FileSystemChangedEventArgs(FileSystemEvents.Deleted, e.FullPath, e.Name, mItemType));
            }
            /// <summary>
            /// Renames are reported as a Name change. With subfolders, Name is relative, e.g.
            /// "sub\a.txt", so GetFileName reduces it to "a.txt".
            /// </summary>
            private void OnWatcherWatcherRenamedEventHandler(object sender, RenamedEventArgs e)
            {
                var handler = ItemChanged;
                handler?.Invoke(this, new FileSystemItemChangedEventArgs(e.OldFullPath, Path.GetFileName(e.OldName), e.FullPath, Path.GetFileName(e.Name), mItemType, FileSystemItemChangeType.Name));
            }
            private void OnLastWriteTimeWatcherChangedEventHandler(object sender, FileSystemEventArgs e)
            {
                var handler = ItemChanged;
                if (handler != null)
                {
                    // The last-write watcher does not know the item type, so it is looked up on
                    // disk; if the item is already gone it is reported as a file. Both wrappers
                    // watch last writes, so each reports only its own item type.
                    var isDirectory = mFileSystem.DirectoryExists(e.FullPath);
                    if (isDirectory != (mItemType == FileSystemItemType.Folder)) return;
                    handler(this, new FileSystemItemChangedEventArgs(e.FullPath, Path.GetFileName(e.Name), isDirectory ? FileSystemItemType.Folder : FileSystemItemType.File, FileSystemItemChangeType.LastWriteTime));
                }
            }
            /// <summary>
            /// Both watchers share this handler, so the outer class cannot tell which of them
            /// failed.
            /// </summary>
            private void OnWatcherErrorEventHandler(object sender, ErrorEventArgs e)
            {
                var handler = Errored;
                handler?.Invoke(this, e.GetException());
            }
        }
    }
}
