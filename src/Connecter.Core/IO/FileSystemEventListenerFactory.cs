/*
 * Fans out file system change notifications from one shared watcher per drive root to listeners
 * registered on individual folders. Listeners register through AddListener when started; the
 * factory records each folder once in mWatchedFolders and starts a watcher for the folder's root
 * if none is running. Watcher callbacks are queued on mTaskFactory and then routed to listeners on
 * the affected folder and its ancestors, and to listeners on monitored folders beneath it. Folder
 * renames also rewrite the stored paths of every affected FolderData. All list changes happen
 * under mLock, while event routing works on snapshots taken by GetWatchedFolders.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Threading;

namespace Connecter.IO
{
    /// <summary>
    /// With the Shared MEF creation policy the container hands out one instance, so every listener
    /// created through it shares the same watcher list.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IFileSystemEventListenerFactory))]
    class FileSystemEventListenerFactory : IFileSystemEventListenerFactory
    {
        private readonly object mLock = new object();
        /// <summary>
        /// Watcher callbacks are not handled on the watcher's thread; each is queued through this
        /// factory's scheduler by OnEventAsync.
        /// </summary>
        private readonly TaskFactory mTaskFactory = new TaskFactory(new SingleThreadTaskScheduler());
        /// <summary>
        /// Holds one entry per distinct encoded folder path, even when several listeners watch that
        /// folder.
        /// </summary>
        private readonly List<FolderData> mWatchedFolders = new List<FolderData>();
        /// <summary>
        /// Holds one watcher per drive root, shared by every watched folder on that root.
        /// </summary>
        private readonly List<IFileSystemWatcher> mFileSystemWatchers = new List<IFileSystemWatcher>();

        private readonly IFileSystem mFileSystem;

        [ImportingConstructor]
        public FileSystemEventListenerFactory(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
        }

        #region IFileSystemEventListenerFactory Members

        /// <summary>
        /// The listener is not registered here; it joins mWatchedFolders only when its Start method
        /// calls AddListener.
        /// </summary>
        public IFileSystemEventListener CreateListener(string folderFullPath, bool includeSubfolders)
        {
            return new FileSystemEventListener(this, folderFullPath, includeSubfolders);
        }

        #endregion

        #region Private Methods

        private void AddListener(FileSystemEventListener listener)
        {
            lock (mLock)
            {
                // Folders are compared by their encoded form, the same key that FolderData keeps
                // in FolderFullPathEnc.
                string encodedFolderPath = PathUtil.GetEncodedDirectoryPath(listener.Folder);
                var folderInfo = mWatchedFolders.FirstOrDefault(f => f.FolderFullPathEnc == encodedFolderPath);

                if (folderInfo == null)
                {
                    folderInfo = new FolderData(listener.Folder);
                    mWatchedFolders.Add(folderInfo);

                    var di = new DirectoryInfo(listener.Folder);
                    var diRoot = di.Root;

                    // When the root is missing, the folder is still recorded and the listener
                    // attached, but no watcher is started for that root.
                    if (!mFileSystem.DirectoryExists(diRoot.FullName))
                    {
                        folderInfo.AddListner(listener);
                        return;
                    }

                    // A second folder on a root that already has a watcher reuses that watcher, so
                    // at most one watcher exists per root.
                    if (!mFileSystemWatchers.Any(w => DirectoryUtils.EqualPaths(w.Folder, diRoot.FullName, false)))
                    {
                        var watcher = new FileSystemWatcherEx(mFileSystem, diRoot.FullName, true);

                        watcher.ItemChanged += OnWatcherItemChangedEventHandler;
                        watcher.ItemDeleted += OnWatcherItemDeletedEventHandler;
                        watcher.ItemCreated += OnWatcherItemCreatedEventHandler;
                        watcher.ErrorOccured += OnWatcherErrorOccuredEventHandler;

                        watcher.Start();

                        mFileSystemWatchers.Add(watcher);
                    }
                }

                // Reached both for a newly recorded folder and for one that already existed;
                // AddListner ignores a listener that is already present.
                folderInfo.AddListner(listener);
            }
        }

        private void RemoveListener(FileSystemEventListener listener)
        {
            lock (mLock)
            {
                // Uses the listener's current Folder, which may have been rewritten by a rename
                // since it was added.
                string folderFullPathEnc = PathUtil.GetEncodedDirectoryPath(listener.Folder);
                var folderInfo = mWatchedFolders.FirstOrDefault(f => f.FolderFullPathEnc == folderFullPathEnc);

                if (folderInfo == null)
                {
                    return;
                }

                folderInfo.RemoveListener(listener);
                // The folder entry is dropped only after its last listener leaves.
                if (!folderInfo.Listeners.Any())
                {
                    mWatchedFolders.Remove(folderInfo);

                    var thiDi = new DirectoryInfo(listener.Folder);
                    var thisRootDi = thiDi.Root;


                    // The root watcher stays alive while any remaining watched folder shares its
                    // root; for example, with C:\a and C:\b watched, removing C:\a keeps the C:\
                    // watcher.
                    bool remove = true;
                    foreach (var info in mWatchedFolders)
                    {
                        var di = new DirectoryInfo(info.FolderFullPath);
                        var diRoot = di.Root;

                        if (DirectoryUtils.EqualPaths(thisRootDi.FullName, diRoot.FullName, false))
                        {
                            remove = false;
                            break;
                        }
                    }

                    if (remove)
                    {
                        // May find nothing when the root did not exist at the time the folder was
                        // added and no watcher was created.
                        var watcher = mFileSystemWatchers.FirstOrDefault(w => DirectoryUtils.EqualPaths(w.Folder, thisRootDi.FullName, false));
                        if (watcher != null)
                        {
                            watcher.Dispose();
                            mFileSystemWatchers.Remove(watcher);
                        }
                    }
                }
            }
        }

        private void OnWatcherItemCreatedEventHandler(object sender, FileSystemChangedEventArgs args)
        {
            // Created items of unknown type are dropped; deletions below pass through whatever
            // their item type.
            if (args.ItemType == FileSystemItemType.Unknown)
            {
                return;
            }

            OnEventAsync(args, OnItemCreated);
        }

        private void OnWatcherItemDeletedEventHandler(object sender, FileSystemChangedEventArgs args)
        {
            OnEventAsync(args, OnItemDeleted);
        }

        private void OnWatcherItemChangedEventHandler(object sender, FileSystemItemChangedEventArgs args)
        {
            // Renames without both the old and the new path are dropped, because OnItemChanged
            // needs both to rebase monitored folders.
            if (args.ItemType == FileSystemItemType.Unknown
                || (args.ItemChangeType == FileSystemItemChangeType.Name
                    && (string.IsNullOrEmpty(args.NewFullPath) || string.IsNullOrEmpty(args.ItemFullPath))))
            {
                return;
            }

            OnEventAsync(args, OnItemChanged);
        }

        private void OnWatcherErrorOccuredEventHandler(object sender, EventArgs e)
        {
            // Reports the failing watcher's root folder on the message bus; listeners themselves
            // get no callback.
            MessageBus.PublishEvent(new FileSystemMonitoringErrorOccurred(((IFileSystemWatcher)sender).Folder));
        }

        private void OnItemCreated(FileSystemChangedEventArgs args)
        {
            // Notifies listeners on the new item's folder and its ancestors first.
            ExecuteEventForFolderAndParents(args);

            if (args.ItemType == FileSystemItemType.Folder)
            {
                // A created folder may recreate monitored folders beneath it; such listeners hear
                // Created for their own folder only if it exists now.
                ExecuteEventForSubfolders(args, listener => mFileSystem.DirectoryExists(listener.Folder));
            }
        }

        private void OnItemDeleted(FileSystemChangedEventArgs args)
        {
            // A deleted folder takes any monitored subfolders with it, so their listeners also
            // receive a Deleted for their own folder.
            ExecuteEventForFolderAndParents(args);
            ExecuteEventForSubfolders(args);
        }

        private void OnItemChanged(FileSystemChangedEventArgs args)
        {
            var itemChangedArgs = (FileSystemItemChangedEventArgs)args;
            // Ancestor listeners receive every change kind, subject to their Changes flags; only
            // folder renames continue past the check below.
            ExecuteEventForFolderAndParents((FileSystemItemChangedEventArgs)args);

            if (itemChangedArgs.ItemType != FileSystemItemType.Folder
                || itemChangedArgs.ItemChangeType != FileSystemItemChangeType.Name)
            {
                return;
            }

            // If this folder has subfolders being monitored then notify the subfolder listeners too
            foreach (var folderData in GetWatchedFolders())
            {
                // Only directory moves reach this point; monitored folders beneath the moved one
                // are told through a ParentFolderName change that carries their computed new path.
                if (PathUtil.IsSubdirectoryOf(folderData.FolderFullPath, itemChangedArgs.ItemFullPath))
                {
                    foreach (var listener in folderData.Listeners)
                    {
                        // This overload also requires the listener's Changes to include the Name
                        // change type carried by these args.
                        if (listener.CanExecuteEventFor(itemChangedArgs))
                        {
                            // Example: renaming C:\a to C:\x with a listener on C:\a\b\c gives
                            // relative path b\c, new path C:\x\b\c and old parent C:\a\b.
                            string folderOldPath = Path.GetDirectoryName(listener.Folder);
                            string relativePath = listener.Folder.Substring(itemChangedArgs.ItemFullPath.Length + 1);
                            string newPath = Path.Combine(itemChangedArgs.NewFullPath, relativePath);

                            var newArgs = new FileSystemItemChangedEventArgs(
                                listener.Folder,
                                folderOldPath,
                                newPath,
                                folderOldPath,
                                FileSystemItemType.Folder,
                                FileSystemItemChangeType.ParentFolderName);

                            // Sent before the stored paths are rewritten below, so the args still
                            // carry the listener's old folder path.
                            listener.OnItemChanged(newArgs);
                        }
                    }
                }
            }

            lock (mLock)
            {
                string encodedFolderPath = PathUtil.GetEncodedDirectoryPath(itemChangedArgs.ItemFullPath);
                // Selects the renamed folder and every watched folder whose encoded path begins
                // with its encoded path.
                var listeners = mWatchedFolders.Where(f => f.FolderFullPathEnc.StartsWith(encodedFolderPath));
                // The extra character skips the separator after the old folder path.
                int removeCharsFromStart = itemChangedArgs.ItemFullPath.Length + 1;

                foreach (var folderData in listeners)
                {
                    // Handle the case when the renamed folder is a folder that is being monitored or one of its subfolders
                    if (folderData.FolderFullPath.Length == itemChangedArgs.ItemFullPath.Length)
                    {
                        folderData.FolderFullPath = itemChangedArgs.NewFullPath;
                    }
                    else
                    {
                        string relativePath = folderData.FolderFullPath.Substring(removeCharsFromStart);
                        folderData.FolderFullPath = Path.Combine(itemChangedArgs.NewFullPath, relativePath);
                    }
                }
            }
        }

        private void ExecuteEventForFolderAndParents(FileSystemChangedEventArgs args)
        {
            // The item's own path is the first level checked, so a listener on a folder that is
            // itself deleted or renamed is found here too.
            DirectoryInfo diStart = new DirectoryInfo(args.ItemFullPath);
            DirectoryInfo di = diStart;

            while (true)
            {
                string thisFolderPathEnc = PathUtil.GetEncodedDirectoryPath(di.FullName);
                // Each level searches a fresh snapshot, so listeners are invoked without holding
                // mLock.
                var folderData = GetWatchedFolders().FirstOrDefault(f => f.FolderFullPathEnc == thisFolderPathEnc);

                if (folderData != null)
                {
                    foreach (var listener in folderData.Listeners)
                    {
                        var changedArgs = args as FileSystemItemChangedEventArgs;
                        // The item's full path is passed as the target directory; change args are
                        // further limited to kinds included in the listener's Changes.
                        if (listener.CanExecuteEventFor(args, diStart)
                            && (changedArgs == null || listener.Changes.HasFlag(changedArgs.ItemChangeType)))
                        {
                            listener.ExecuteEvent(args);
                        }
                    }
                }

                // Ends after the root level, whose Parent is null.
                if (di.Parent == null)
                {
                    return;
                }

                di = di.Parent;
            }
        }

        private void ExecuteEventForSubfolders(FileSystemChangedEventArgs args, Func<IFileSystemEventListener, bool> additionalCondition = null)
        {
            foreach (var folderData in GetWatchedFolders())
            {
                // Only monitored folders strictly below the item qualify; the item's own folder
                // was handled by ExecuteEventForFolderAndParents.
                if (PathUtil.IsSubdirectoryOf(folderData.FolderFullPath, args.ItemFullPath))
                {
                    foreach (var listener in folderData.Listeners)
                    {
                        // This overload checks only IsRunning and Events, so the name Filter is
                        // not applied to these synthesized events.
                        if (listener.CanExecuteEventFor(args))
                        {
                            if (additionalCondition == null || additionalCondition(listener))
                            {
                                // The event is restated from the listener's point of view: the
                                // item becomes the listener's own folder and its parent becomes
                                // that folder's directory.
                                var newArgs = new FileSystemChangedEventArgs(
                                    args.EventType,
                                    listener.Folder,
                                    Path.GetDirectoryName(listener.Folder),
                                    args.ItemType);

                                listener.ExecuteEvent(newArgs);
                            }
                        }
                    }
                }
            }
        }

        private void OnEventAsync(FileSystemChangedEventArgs args, Action<FileSystemChangedEventArgs> action)
        {
            // Each callback is queued rather than run inline, so the watcher is not held up by
            // listener handlers.
            var task = mTaskFactory.StartNew(() => action(args));

            // Runs only when the action faulted and only logs the exception, so a failing handler
            // does not stop later events.
            task.ContinueWith(
                t => Log.Error(t.Exception, "Error while executing event!"),
                CancellationToken.None,
                TaskContinuationOptions.OnlyOnFaulted,
                TaskScheduler.Default);
        }

        private List<FolderData> GetWatchedFolders()
        {
            lock (mLock)
            {
                // Returns a copy so callers can iterate while AddListener or RemoveListener change
                // the list; the FolderData objects themselves are shared.
                return new List<FolderData>(mWatchedFolders);
            }
        }

        #endregion

        #region Private Types

        /// <summary>
        /// Groups the listeners registered for one folder path and keeps their Folder in step with
        /// that path.
        /// </summary>
        private class FolderData
        {
            private readonly object mLock = new object();
            private readonly List<FileSystemEventListener> mListeners = new List<FileSystemEventListener>();

            private string mFolderFullPath;

            public string FolderFullPath
            {
                get { return mFolderFullPath; }
                set
                {
                    mFolderFullPath = value;
                    // Keeps the lookup key in step with the path, so a renamed folder is found
                    // again under its new encoded path.
                    FolderFullPathEnc = PathUtil.GetEncodedDirectoryPath(mFolderFullPath);

                    foreach (var listener in mListeners)
                    {
                        // Pushes the new path into every listener so that their path checks use
                        // the renamed location.
                        listener.Folder = mFolderFullPath;
                    }
                }
            }

            public string FolderFullPathEnc { get; private set; }

            public IEnumerable<FileSystemEventListener> Listeners
            {
                get
                {
                    lock (mLock)
                    {
                        // Returns a copy so that callers iterate outside this lock.
                        return new List<FileSystemEventListener>(mListeners);
                    }
                }
            }

            public FolderData(string folder)
            {
                this.FolderFullPath = folder;
            }

            public void AddListner(FileSystemEventListener listener)
            {
                lock (mLock)
                {
                    // Adding the same listener twice keeps a single entry.
                    if (!mListeners.Contains(listener))
                    {
                        mListeners.Add(listener);
                    }
                }
            }

            public bool RemoveListener(FileSystemEventListener listener)
            {
                lock (mLock)
                {
                    // Returns false when the listener was not present.
                    return mListeners.Remove(listener);
                }
            }
        }

        /// <summary>
        /// A per-folder subscription that the factory feeds with events; its settings can change
        /// only while stopped.
        /// </summary>
        private class FileSystemEventListener : IFileSystemEventListener, IDisposable
        {
            private readonly FileSystemEventListenerFactory mMonitor;

            private string mRegexPattern;

            private bool mIsDisposed;
            private bool mIsRegistered;
            /// <summary>
            /// Volatile because Start and Stop may run on other threads than the queued handlers
            /// that read IsRunning.
            /// </summary>
            private volatile bool mIsRunning;

            private string mFilter;
            private FileSystemEvents mEvents;
            private FileSystemItemChangeType mChanges;

            public bool IsRunning { get { return mIsRunning; } }

            /// <summary>
            /// Settable so that FolderData can move the listener to a renamed folder's new path.
            /// </summary>
            public string Folder { get; set; }

            public bool IncludeSubfolders { get; private set; }

            public string Filter
            {
                get { return mFilter; }
                set
                {
                    ThrowIfRunning("Filter");
                    mFilter = value;

                    // An empty filter or "*" clears any previously built pattern, so every name
                    // passes.
                    if (!string.IsNullOrEmpty(mFilter) && mFilter != "*")
                    {
                        mRegexPattern = WildcardPatternToRegexPattern(mFilter);
                    }
                    else
                    {
                        mRegexPattern = null;
                    }
                }
            }

            public FileSystemEvents Events
            {
                get { return mEvents; }
                set
                {
                    ThrowIfRunning("Events");
                    mEvents = value;
                }
            }

            public FileSystemItemChangeType Changes
            {
                get { return mChanges; }
                set
                {
                    ThrowIfRunning("Changes");
                    mChanges = value;
                }
            }

            public event FileSystemItemCreatedEventHandler ItemCreated;
            public event FileSystemItemDeletedEventHandler ItemDeleted;
            public event FileSystemItemChangedEventHandler ItemChanged;

            public FileSystemEventListener(FileSystemEventListenerFactory monitor, string folderFullPath, bool includeSubfolders)
            {
                mMonitor = monitor;
                Folder = folderFullPath;
                IncludeSubfolders = includeSubfolders;

                // Defaults: every name passes, all three event kinds are enabled and only Name and
                // ParentFolderName changes are reported.
                mFilter = "*";
                mEvents = (FileSystemEvents.Created | FileSystemEvents.Changed | FileSystemEvents.Deleted);
                mChanges = (FileSystemItemChangeType.Name | FileSystemItemChangeType.ParentFolderName);
            }

            public void Start()
            {
                // A second Start while running does nothing.
                if (mIsRunning)
                {
                    return;
                }

                mIsRunning = true;

                // Registration happens once; Stop only clears the running flag, so a restarted
                // listener is still registered with the factory.
                if (!mIsRegistered)
                {
                    mIsRegistered = true;
                    mMonitor.AddListener(this);
                }
            }

            public void OnItemCreated(FileSystemChangedEventArgs args)
            {
                var handler = ItemCreated;
                if (handler != null)
                {
                    handler(this, args);
                }
            }

            public void OnItemDeleted(FileSystemChangedEventArgs args)
            {
                var handler = ItemDeleted;
                if (handler != null)
                {
                    handler(this, args);
                }
            }

            public void OnItemChanged(FileSystemItemChangedEventArgs args)
            {
                var handler = ItemChanged;
                if (handler != null)
                {
                    handler(this, args);
                }
            }

            public string WildcardPatternToRegexPattern(string pattern)
            {
                // Escape whole input
                string result = Regex.Escape(pattern.Replace('/', Path.DirectorySeparatorChar));

                // Replace "*" with ".*" - any characters can replace "*", including path separators
                result = result.Replace("\\*", ".*");

                // Replace "?" with "."
                result = result.Replace("\\?", ".");

                // Add anchors
                result = string.Format("^{0}$", result);

                // Example: "*.txt" is escaped to "\*\.txt", becomes ".*\.txt" and returns
                // "^.*\.txt$".
                return result;
            }

            public bool PassesFilter(string itemName)
            {
                // A null pattern, left by "*" or an empty filter, lets every name through;
                // otherwise the match ignores case.
                return string.IsNullOrEmpty(mRegexPattern)
                       || Regex.IsMatch(itemName, mRegexPattern, RegexOptions.IgnoreCase);
            }

            public void ExecuteEvent(FileSystemChangedEventArgs args)
            {
                // Created and Deleted go to their own events; every other event type goes to
                // ItemChanged.
                switch (args.EventType)
                {
                    case FileSystemEvents.Created:
                        OnItemCreated(args);
                        break;
                    case FileSystemEvents.Deleted:
                        OnItemDeleted(args);
                        break;
                    default:
                        // Any event other than Created or Deleted is expected to carry
                        // FileSystemItemChangedEventArgs.
                        OnItemChanged((FileSystemItemChangedEventArgs)args);
                        break;
                }
            }

            public bool CanExecuteEventFor(FileSystemChangedEventArgs args)
            {
                // Used for synthesized subfolder events, so the name Filter and the folder depth
                // are not checked here.
                return (IsRunning && Events.HasFlag(args.EventType));
            }

            public bool CanExecuteEventFor(FileSystemChangedEventArgs args, DirectoryInfo targetDirectory)
            {
                if (IsRunning
                    && PassesFilter(args.ItemName)
                    && Events.HasFlag(args.EventType))
                {
                    // check if this listener is for the specified folder or since this listener is
                    // able to check subfolders - then for searched folder subdirectory
                    if (!DirectoryUtils.EqualPaths(targetDirectory.FullName, this.Folder, false) && !this.IncludeSubfolders)
                    {
                        return targetDirectory.IsDirectSubdirectoryOf(this.Folder);
                    }
                    else
                    {
                        // Reached when the target is the listener's folder itself or subfolders
                        // are included.
                        return targetDirectory.IsSubdirectoryOf(this.Folder);
                    }
                }

                return false;
            }

            public bool CanExecuteEventFor(FileSystemItemChangedEventArgs args)
            {
                // Used for rename notifications sent to listeners beneath a renamed folder;
                // requires both the event type and the change kind to be enabled.
                return (IsRunning && Events.HasFlag(args.EventType) && Changes.HasFlag(args.ItemChangeType));
            }

            public void Stop()
            {
                // Stays registered with the factory; events are ignored only through the IsRunning
                // checks in CanExecuteEventFor.
                mIsRunning = false;
            }

            public void Dispose()
            {
                // Repeated Dispose calls do nothing after the first.
                if (mIsDisposed)
                {
                    return;
                }

                mIsDisposed = true;
                mIsRunning = false;
                // Unregistering may dispose the root watcher when this was the last watched folder
                // on that root.
                mMonitor.RemoveListener(this);
            }

            private void ThrowIfRunning(string propertyName)
            {
                // Filter, Events and Changes may only be set while stopped, so the listener's
                // settings do not change while events arrive.
                if (IsRunning)
                {
                    throw new FileSystemEventListenerException("Cannot set property " + propertyName + "! File system watcher is running!");
                }
            }
        }

        #endregion
    }
}
