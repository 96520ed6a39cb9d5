/*
 * Merges several directory watchers into one source of change events, keyed by the path string
 * each was started with. WatchDirectory starts a watcher for a new path or retunes the one already
 * tracked, and RemoveWatchedDirectory disposes and forgets it. Each watcher's Changed, Created,
 * Deleted, Renamed and Error events pass through private handlers that re-raise them on this
 * object's public events with this object as sender. Dispose stops every watcher still in the map.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Diagnostics;
using System.IO;

namespace sybelio.IO
{
    public class FileSystemWatcherEx : System.IDisposable
    {
        /// <summary>
        /// Keys are the path strings exactly as passed in, compared by the default ordinal string
        /// comparer, so two spellings of one directory get two watchers.
        /// </summary>
        private Dictionary<string, FileSystemWatcher> mWatchers;
        public event FileSystemEventHandler Changed;
        public event FileSystemEventHandler Created;
        public event FileSystemEventHandler Deleted;
        public event RenamedEventHandler Renamed;
        public event ErrorEventHandler Error;

        public FileSystemWatcherEx()
        {
            mWatchers = new Dictionary<string, FileSystemWatcher>();
        }

        public void WatchDirectory(string fullPath, string filter = "*.*",
            NotifyFilters notifyFilters = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.CreationTime)
        {
            FileSystemWatcher aWatcher = null;
            bool aIsTracked = mWatchers.TryGetValue(fullPath, out aWatcher);
            
            // For a tracked path, only the filter and notify flags are replaced; handlers are not
            // attached again, so each event is still raised once.
            if (aIsTracked)
            {
                aWatcher.Filter = filter;
                aWatcher.NotifyFilter = notifyFilters;
                return;
            }
            // If this constructor throws, for example on a missing directory, nothing is added to
            // the map.
            aWatcher = new FileSystemWatcher(fullPath, filter);
            aWatcher.Filter = filter;
            aWatcher.NotifyFilter = notifyFilters;
            aWatcher.Changed += OnWatcherChanged;
            aWatcher.Created += OnWatcherCreated;
            aWatcher.Deleted += OnWatcherDeleted;
            aWatcher.Renamed += OnWatcherRenamed;
            aWatcher.Error += OnWatcherError;
            // Raising is switched on only after all five handlers are attached, so no early event
            // is missed.
            aWatcher.EnableRaisingEvents = true;
            mWatchers.Add(fullPath, aWatcher);
        }

        public void RemoveWatchedDirectory(string fullPath)
        {
            FileSystemWatcher aWatcher = null;
            bool aIsTracked = mWatchers.TryGetValue(fullPath, out aWatcher);

            if (aIsTracked)
            {
                // Disposing before removal stops the watcher's events; an untracked path is
                // ignored.
                aWatcher.Dispose();
                mWatchers.Remove(fullPath);
            }
        }
            

        private void OnWatcherChanged(object sender, FileSystemEventArgs e) { OnChanged(e); }
        private void OnWatcherCreated(object sender, FileSystemEventArgs e) { OnCreated(e); }
        private void OnWatcherDeleted(object sender, FileSystemEventArgs e) { OnDeleted(e); }
        private void OnWatcherRenamed(object sender, RenamedEventArgs e) { OnRenamed(e); }

        private void OnWatcherError(object sender, ErrorEventArgs error)
        {
            // With a debugger attached, execution halts here before subscribers see the error.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }
            // Copying the delegate first means a handler removed on another thread cannot turn it
            // null between the check and the call.
            ErrorEventHandler aHandler = Error;
            if (aHandler != null)
            {
                aHandler(this, error);
            }
        }

        private void OnChanged(FileSystemEventArgs e)
        {
            FileSystemEventHandler aHandler = Changed;
            if (aHandler != null)
            {
                // Subscribers receive this object as sender, not the inner watcher, so the
                // directory is known only from the event args.
                aHandler(this, e);
            }
        }

        private void OnCreated(FileSystemEventArgs e)
        {
            FileSystemEventHandler aHandler = Created;
            if (aHandler != null)
            {
                aHandler(this, e);
            }
        }

        private void OnDeleted(FileSystemEventArgs e)
        {
            FileSystemEventHandler aHandler = Deleted;
            if (aHandler != null)
            {
                aHandler(this, e);
            }
        }

        private void OnRenamed(RenamedEventArgs e)
        {
            RenamedEventHandler aHandler = Renamed;
            if (aHandler != null)
            {
                aHandler(this, e);
            }
        }

        public void Dispose()
        {
            // Every tracked watcher is disposed, but the map entries are left in place.
            foreach (FileSystemWatcher aWatcher in mWatchers.Values)
            {
                aWatcher.Dispose();
            }
        }
    }
}
