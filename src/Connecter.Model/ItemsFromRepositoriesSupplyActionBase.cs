/*
 * Keeps a container of supplied items in step with a set of repository directories on disk. The
 * constructor subscribes handlers for file-system and item domain events on the message bus. Each
 * handler checks the repository set to see whether the affected path belongs, then queues work on
 * the container task manager. The nested synchronizer is created in OnInitialize from the same
 * repository set. It reconciles container contents with the files on disk, sets each item's
 * missing-file flag, and caches each folder's creation and last-write times so later passes can
 * skip unchanged folders. The synchronizer copies the repositories with ToArray when it is built,
 * so repositories added by SetRepositories after OnInitialize reach the event handlers but not the
 * synchronizer's folder scans.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using sybelio.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Schedulers;
using System.Collections.Concurrent;
using System.IO;
using sybelio.Diagnostics;

namespace Connecter.Model
{
    /// <summary>
    /// Supplies the items whose files lie in one of the registered repositories. Subclasses choose,
    /// through IncludeChildRepositories, whether files in nested folders count or only files
    /// directly inside a repository directory.
    /// </summary>
    internal abstract class ItemsFromRepositoriesSupplyActionBase : ItemsSupplyActionBase
    {
        /// <summary>
        /// Gets the file system representing the total set of physical files used.
        /// </summary>
        protected readonly IFileSystem mFileSystem;

        /// <summary>
        /// Used by the synchronizer to look up or create the item for a file path that the
        /// container does not hold yet.
        /// </summary>
        protected readonly IItemsManager mItemsManager;
        
        /// <summary>
        /// A HashSet, so adding a repository that is already present under its equality comparer
        /// has no effect. It is read by every membership check and cleared in OnDispose.
        /// </summary>
        private readonly HashSet<IRepository> mRepositories;

        /// <summary>
        /// Stays null until OnInitialize runs. The directory-deleted handler checks for null; the
        /// container tasks that call into it do not.
        /// </summary>
        private ItemsFromRepositoriesFileSystemSynchronizer mSynchronizer;

        /// <summary>
        /// When true, a file anywhere below a repository directory belongs to it. When false, only
        /// files whose directory equals the repository directory belong.
        /// </summary>
        protected abstract bool IncludeChildRepositories { get; }

        protected ItemsFromRepositoriesSupplyActionBase(IItemTypeSystem typeSystem, IFileSystem fileSystem, IItemsManager itemsManager, ISettingsManager settingsManager)
            : base(typeSystem, settingsManager)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;

            mRepositories = new HashSet<IRepository>();
            
            // Handlers are registered here in the constructor, before OnInitialize creates the
            // synchronizer, so an event can arrive while mSynchronizer is still null.
            MessageBus.RegisterEventHandler<ItemMovedInFS>(OnItemMovedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemCopiedInFS>(OnItemCopiedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemMissingInFSChanged>(OnItemMissingInFSChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<ItemIsCataloguedChanged>(OnItemCataloguedStateChangedDomainEventHandler);

            MessageBus.RegisterEventHandler<DirectoryCreatedInFS>(OnRepositoryCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<DirectoryDeletedInFS>(OnRepositoryDeletedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryBranchMissingStateChanged>(OnRepositoryIsMissingInFsDomainEventHandler);
            MessageBus.RegisterEventHandler<FileSystemMonitoringErrorOccurred>(OnFileSystemMonitoringErrorOccurredDomainEventHandler);
        }

        /// <summary>
        /// Calls base initialization first, then builds the synchronizer. The synchronizer receives
        /// this instance so it can subscribe to SupplyStarted, call TryCreateResult and reach the
        /// container task manager.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            mSynchronizer = new ItemsFromRepositoriesFileSystemSynchronizer(mFileSystem, mItemsManager, mSettingsManager, this, mRepositories, IncludeChildRepositories);
        }

        /// <summary>
        /// Adds to the current set rather than replacing it. It must run before OnInitialize for
        /// the synchronizer's scans to see these repositories.
        /// </summary>
        protected void SetRepositories(IEnumerable<IRepository> repositories)
        {
            mRepositories.AddRange(repositories);
        }

        /// <summary>
        /// Accepts an item only if some repository claims it. In child mode, repository C:\Repo
        /// accepts C:\Repo\a\b.txt through IsParentOf. In flat mode the item's DirectoryPath must
        /// equal C:\Repo exactly, so C:\Repo\a\b.txt is rejected. An empty repository set rejects
        /// every item.
        /// </summary>
        protected override bool TryCreateResult(IBaseItem item, out ItemSupplyResult result)
        {
            bool matches = false;
            if (IncludeChildRepositories)
            {
                matches = mRepositories.Any(r => r.DirectoryPath.IsParentOf(item.FilePath));
            }
            else
            {
                matches = mRepositories.Any(r => r.DirectoryPath == item.DirectoryPath);
            }
            
            if (matches)
            {
                result = new ItemSupplyResult(item);
                return true;
            }

            result = null;
            return false;
        }

        private void HandleItemAddedInFS(FilePath itemPath)
        {
            // Filters on the caller's thread, so only paths in a repository (flat mode) or below
            // one (child mode) queue a container task. The synchronizer then repeats the duplicate
            // and file-type checks inside the task.
            if (mRepositories.Any(r => r.DirectoryPath == itemPath.DirectoryPath)
                || IncludeChildRepositories && mRepositories.Any(r => itemPath.DirectoryPath.IsSubdirectoryOf(r.DirectoryPath)))
            {
                mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
                {
                    mSynchronizer.HandleFileAddedInFS(container, itemPath);
                }, "Error while modifying ItemsContainer!");
            }
        }

        /// <summary>
        /// Resolves the new directory to a repository path before scanning files. The scan then
        /// enumerates that repository path, not the created directory.
        /// </summary>
        private void OnRepositoryCreatedInFSDomainEventHandler(DirectoryCreatedInFS evnt)
        {
            mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
            {
                DirectoryPath relativeRepositoryPath = evnt.DirectoryPath;
                DirectoryPath repositoryPath = null;
                foreach (var r in mRepositories.Select(r => r.DirectoryPath))
                {
                    // Picks the first repository that equals the new directory or, in child mode,
                    // contains it. The else branch picks a repository lying beneath the new
                    // directory, so recreating C:\Repo restores repository C:\Repo\Docs. When
                    // several repositories match, the winner depends on the set's enumeration
                    // order.
                    if (r == relativeRepositoryPath || IncludeChildRepositories && relativeRepositoryPath.IsSubdirectoryOf(r))
                    {
                        repositoryPath = r;
                        break;
                    }
                    else if (r.IsSubdirectoryOf(relativeRepositoryPath))
                    {
                        repositoryPath = r;
                        break;
                    }
                }

                // Covers both the no-match case, where repositoryPath stays null, and a repository
                // that does not exist on disk yet.
                if (repositoryPath.IsNullOrEmpty() || !this.mFileSystem.DirectoryExists(repositoryPath))
                {
                    return;
                }

                // Mirrors the membership rule: recursive enumeration only when child folders
                // count.
                var mode = IncludeChildRepositories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                this.mFileSystem.SafelyEnumerateFiles(repositoryPath, mode, delegate(IFileInfo finfo)
                {
                    mSynchronizer.HandleFileAddedInFS(container, finfo.FullName.ToFilePath());
                });

            }, "Error while modifying ItemsContainer!");
        }

        /// <summary>
        /// Only drops cached directory times for the deleted path and everything below it.
        /// Container items are not removed here.
        /// </summary>
        private void OnRepositoryDeletedInFSDomainEventHandler(DirectoryDeletedInFS evnt)
        {
            if (mSynchronizer != null)
                mSynchronizer.OnRepositoriesDeleted(new string[] {evnt.DirectoryPath.FullPath});
        }

        /// <summary>
        /// Removes every container item under the old path (the true argument includes subfolders).
        /// It then forces a full resync, which clears the cache so every folder is rescanned and
        /// items under the new path are picked up.
        /// </summary>
        void OnRepositoryFullPathChangedDomainEventHandler(RepositoryFullPathChanged evnt)
        {
            mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
            {
                var items = container.GetItemsFromDirectory(evnt.OldRepositoryPath, true);
                foreach (var item in items)
                {
                    container.Remove(item);
                }

                mSynchronizer.SyncContainerWithRepositories(true);

            }, "Error while modifying ItemsContainer!");
        }

        /// <summary>
        /// Any change to a repository branch's missing state triggers a forced resync, which
        /// rescans every folder regardless of cached times.
        /// </summary>
        void OnRepositoryIsMissingInFsDomainEventHandler(RepositoryBranchMissingStateChanged obj)
        {
            mItemsContainerTasksManager.StartContainerTask(delegate
            {
                mSynchronizer.SyncContainerWithRepositories(true);

            }, "Error while modifying ItemsContainer!");
        }

        /// <summary>
        /// A created, moved or copied file is treated alike: only its resulting path matters.
        /// </summary>
        private void OnItemCreatedInFSDomainEventHandler(FileCreatedInFS evnt)
        {
            HandleItemAddedInFS(evnt.FilePath);
        }

        void OnItemMovedInFSDomainEventHandler(ItemMovedInFS evnt)
        {
            HandleItemAddedInFS(evnt.NewItemFilePath);
        }

        void OnItemCopiedInFSDomainEventHandler(ItemCopiedInFS evnt)
        {
            HandleItemAddedInFS(evnt.DestinationItemFilePath);
        }

        void OnItemFullPathChangedDomainEventHandler(ItemFullPathChanged evnt)
        {
            // Casts to BaseItem, so the event's item must be a BaseItem for this handler to
            // proceed.
            var item = (BaseItem)evnt.Item;

            bool isOldPathContained = false;
            bool isNewPathContained = false;
            // Both flags are computed with the same rules as TryCreateResult. In flat mode the old
            // path's directory is compared directly with each repository directory.
            if (IncludeChildRepositories)
            {
                isOldPathContained = this.mRepositories.Any(r => r.DirectoryPath.IsParentOf(evnt.OldItemPath));
                isNewPathContained = this.mRepositories.Any(r => r.DirectoryPath.IsParentOf(item.FilePath));
            }
            else
            {
                var repositoryPath = evnt.OldItemPath.DirectoryPath;
                isOldPathContained = this.mRepositories.Any(r => r.DirectoryPath == repositoryPath);
                isNewPathContained = this.mRepositories.Any(r => r.DirectoryPath == item.DirectoryPath);
            }
            

            // A rename within the repository set leaves membership unchanged, so no container task
            // is queued.
            if (isOldPathContained && isNewPathContained)
            {
                return;
            }

            // Covers the remaining cases. An item moving out is removed. An item moving in that is
            // not already present is added through TryCreateResult. An item outside before and
            // after is left alone.
            mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
            {
                if (isOldPathContained && !isNewPathContained)
                {
                    container.Remove(item);
                }
                if (!container.Contains(item) && !isOldPathContained)
                {
                    if (isNewPathContained)
                    {
                        ItemSupplyResult result = null;
                        if (TryCreateResult(item, out result))
                        {
                            container.Add(result);
                        }
                    }
                }
            }, "Error while modifying ItemsContainer!");
        }

        void OnItemMissingInFSChangedDomainEventHandler(ItemMissingInFSChanged evnt)
        {
            // Removal is requested whenever the file is now missing; otherwise the item may be
            // re-added.
            OnItemChanged(evnt.Item, evnt.Item.IsFileMissingInFS);
        }

        void OnItemCataloguedStateChangedDomainEventHandler(ItemIsCataloguedChanged evnt)
        {
            // A catalogued item stays even when its file is missing; only an uncatalogued, missing
            // item is flagged for removal.
            OnItemChanged(evnt.Item, evnt.Item.IsCatalogued == false && evnt.Item.IsFileMissingInFS);
        }

        private void OnFileSystemMonitoringErrorOccurredDomainEventHandler(FileSystemMonitoringErrorOccurred evnt)
        {

        }

        /// <summary>
        /// With remove true, an item in the container goes through HandleItemDeletedFromFS, which
        /// keeps catalogued items of listed types. An item absent from the container but catalogued
        /// is re-added and its missing flag refreshed. With remove false, an absent item is added
        /// only if its directory is in, or (child mode) below, a repository.
        /// </summary>
        void OnItemChanged(IBaseItem bitem, bool remove)
        {
            var item = (BaseItem)bitem;
            mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
            {
                if (remove)
                {
                    if (container.Contains(item))
                    {
                        mSynchronizer.HandleItemDeletedFromFS(container, item);
                    }
                    else if (item.IsCatalogued)
                    {
                        mSynchronizer.HandleItemAddedInFS(container, item);
                    }
                }
                else
                {
                    var itemRepositoryPath = item.DirectoryPath;
                    if (!container.Contains(item))
                    {
                        if (mRepositories.Any(r => r.DirectoryPath == itemRepositoryPath)
                            || IncludeChildRepositories && mRepositories.Any(r => itemRepositoryPath.IsSubdirectoryOf(r.DirectoryPath)))
                        {
                            mSynchronizer.HandleItemAddedInFS(container, item);
                        }
                    }        
                }
            }, "Error while modifying ItemsContainer!");
        }

        /// <summary>
        /// Unregisters every handler registered in the constructor and empties the repository set,
        /// after which membership checks match nothing.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            
            MessageBus.UnregisterEventHandler<DirectoryCreatedInFS>(OnRepositoryCreatedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<DirectoryDeletedInFS>(OnRepositoryDeletedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<RepositoryFullPathChanged>(OnRepositoryFullPathChangedDomainEventHandler);
            MessageBus.UnregisterEventHandler<RepositoryBranchMissingStateChanged>(OnRepositoryIsMissingInFsDomainEventHandler);

            MessageBus.UnregisterEventHandler<ItemMovedInFS>(OnItemMovedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<ItemCopiedInFS>(OnItemCopiedInFSDomainEventHandler); 
            MessageBus.UnregisterEventHandler<FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.UnregisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedDomainEventHandler);
            MessageBus.UnregisterEventHandler<ItemMissingInFSChanged>(OnItemMissingInFSChangedDomainEventHandler);
            MessageBus.UnregisterEventHandler<ItemIsCataloguedChanged>(OnItemCataloguedStateChangedDomainEventHandler);

            MessageBus.UnregisterEventHandler<FileSystemMonitoringErrorOccurred>(OnFileSystemMonitoringErrorOccurredDomainEventHandler);

            mRepositories.Clear();
        }

        /// <summary>
        /// Reconciles the container with the folders on disk. It also keeps per-folder creation and
        /// last-write times so that a non-forced sync rescans only the folders whose times changed
        /// since the last pass.
        /// </summary>
        private class ItemsFromRepositoriesFileSystemSynchronizer
        {
            /// <summary>
            /// Keyed by encoded directory path. Entries are written by tasks on mTaskFactory and
            /// removed in a container task that the worker waits on, so these accesses occur one at
            /// a time.
            /// </summary>
            private readonly Dictionary<string, DirectoryInfoCache> mDirectoryInfoCache;
            /// <summary>
            /// A scheduler with concurrency 1 runs cache priming, sync passes and deletion cleanup
            /// one at a time, in the order they were queued.
            /// </summary>
            private readonly TaskFactory mTaskFactory;

            /// <summary>
            /// Snapshot of a directory's encoded path and timestamps, compared on the next sync to
            /// decide whether the folder must be rescanned.
            /// </summary>
            private class DirectoryInfoCache
            {
                public readonly string FullPathEnc;
                public readonly DateTime CreationTime;
                public readonly DateTime LastWriteTime;

                public DirectoryInfoCache(string fullPathEnc, DateTime creationTime, DateTime lastWriteTime)
                {
                    this.FullPathEnc = fullPathEnc;
                    this.CreationTime = creationTime;
                    this.LastWriteTime = lastWriteTime;
                }

            }
            
            /// <summary>
            /// Fixed copy of the repositories taken at construction; later changes to the owner's
            /// set are not seen here.
            /// </summary>
            private readonly IEnumerable<IRepository> mRepositories;
            private readonly bool mIncludeChildRepositories;
            private readonly IFileSystem mFileSystem;
            private readonly IItemsManager mItemsManager;
            private readonly ISettingsManager mSettingsManager;
            private readonly ItemsFromRepositoriesSupplyActionBase mSupplyAction;

            public ItemsFromRepositoriesFileSystemSynchronizer(IFileSystem fileSystem, IItemsManager itemsManager, ISettingsManager settingsManager, ItemsFromRepositoriesSupplyActionBase supplyAction, IEnumerable<IRepository> repositories, bool includeChildRepositories)
            {
                this.mSupplyAction = supplyAction;
                this.mFileSystem = fileSystem;
                this.mItemsManager = itemsManager;
                this.mSettingsManager = settingsManager;
                this.mRepositories = repositories.ToArray();
                this.mIncludeChildRepositories = includeChildRepositories;
                this.mTaskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(1));
                this.mDirectoryInfoCache = new Dictionary<string, DirectoryInfoCache>();

                // Supply start decides between a cached incremental sync and a cache-priming pass.
                mSupplyAction.SupplyStarted += OnSupplyStartedEventHandler;
            }

            /// <summary>
            /// Ignores paths already present as a result and file names outside the global file
            /// types list. It reuses the container's item for the path, or else asks the items
            /// manager. If neither yields an item, nothing happens. Otherwise the item is added
            /// only if TryCreateResult accepts it, and its missing flag is refreshed even when it
            /// was not added.
            /// </summary>
            public void HandleFileAddedInFS(ItemsContainer container, FilePath filePath)
            {
                if (container.Any(s => s.Result.FilePath == filePath))
                    return;

                var filter = FilesFilter.FromString(mSupplyAction.mTypeSystem.GlobalFileTypesList);
                if (!filter.ContainsFile(filePath.FileName.Value))
                {
                    return;
                }
                
                BaseItem item = container.GetItem(filePath);
                if (item == null)
                {
                    item = (BaseItem)this.mItemsManager.GetItemFor(filePath);
                }
                
                if (item != null)
                {
                    if (!container.Contains(item))
                    {
                        ItemSupplyResult supplyItem = null;
                        if (mSupplyAction.TryCreateResult(item, out supplyItem))
                        {
                            container.Add(supplyItem);
                        }
                    }
                    item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
                }
            }

            /// <summary>
            /// Same as HandleFileAddedInFS for an item that is already known. The missing flag is
            /// refreshed even when the file type is not listed.
            /// </summary>
            public void HandleItemAddedInFS(ItemsContainer container, IBaseItem item)
            {
                var iitem = (BaseItem)item;
                var filter = FilesFilter.FromString(mSupplyAction.mTypeSystem.GlobalFileTypesList);
                if (filter.ContainsFile(iitem.FileName.Value) && !container.Contains(iitem))
                {
                    //if item no longer in available in temporary list (was removed without deleting from database)
                    //readd it to available items list
                    ItemSupplyResult supplyItem = null;
                    if (mSupplyAction.TryCreateResult(iitem, out supplyItem))
                    {
                        container.Add(supplyItem);
                    }
                }
                iitem.IsFileMissingInFS = !this.mFileSystem.FileExists(iitem.FilePath);

            }

            /// <summary>
            /// The item is always flagged missing. Catalogued items of a listed file type stay in
            /// the container so they remain visible as missing; all others are removed.
            /// </summary>
            public void HandleItemDeletedFromFS(ItemsContainer container, BaseItem item)
            {
                //remove item from available items list
                item.IsFileMissingInFS = true;
                var filter = FilesFilter.FromString(mSupplyAction.mTypeSystem.GlobalFileTypesList);
                if (!item.IsCatalogued || !filter.ContainsFile(item.FileName.Value))
                {
                    container.Remove(item);
                }
            }


            /// <summary>
            /// Queued on the worker rather than run inline, so it cannot interleave with a sync
            /// pass that is reading or writing the cache.
            /// </summary>
            public void OnRepositoriesDeleted(string[] repositoryFullPaths)
            {
                // Runs on the same worker thread as the sync and cache-priming passes.
                mTaskFactory.StartNew(() =>
                {
                    foreach (var folderFullPath in repositoryFullPaths)
                    {
                        var repositoryPathEnc = folderFullPath.GetEncodedDirectoryPath();
                        // Iterates over a ToArray snapshot because removing from the dictionary
                        // while enumerating its Values would throw.
                        foreach (var d in mDirectoryInfoCache.Values.ToArray())
                        {
                            if (d.FullPathEnc == repositoryPathEnc
                                || d.FullPathEnc.IsSubdirectoryOf(repositoryPathEnc))
                            {
                                mDirectoryInfoCache.Remove(d.FullPathEnc);
                            }
                        }
                    }
                });
            }

            /// <summary>
            /// A forced sync clears the cache first, so every folder looks unseen and is rescanned.
            /// </summary>
            public void SyncContainerWithRepositories(bool force = false)
            {
                mTaskFactory.StartNew(() =>
                {
                    if(force)
                        mDirectoryInfoCache.Clear();

                    // Works on a copy. SyncContainerWithFolder removes each folder it visits from
                    // the copy, so afterwards only cached folders that were not found remain, such
                    // as deleted or now-ignored ones. For example, with A and A\B cached and B
                    // deleted, only A is visited and A\B is left over.
                    var dirInfos = new Dictionary<string, DirectoryInfoCache>(this.mDirectoryInfoCache);
                    foreach (var r in mRepositories)
                    {
                        if (mIncludeChildRepositories)
                        {
                            var ignoreListFilter = FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList);
                            mFileSystem.SafelyEnumerateDirectories(r.DirectoryPath.FullPath, ignoreListFilter, SearchOption.AllDirectories, repositoryFullPath => SyncContainerWithFolder(repositoryFullPath, dirInfos));
                        }
                        else
                        {
                            SyncContainerWithFolder(r.DirectoryPath.FullPath, dirInfos);
                        }
                    }
                    // For each leftover folder, container items whose encoded path starts with it
                    // get their missing flag refreshed, and the folder's cache entry is dropped.
                    if (dirInfos.Any())
                    {
                        mSupplyAction.mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
                        {
                            foreach (var folderFullPath in dirInfos.Keys)
                            {
                                // Snapshots the results as BaseItem instances once per folder, so
                                // the container is not enumerated while items are being updated.
                                var items = container.Select(r => r.Result).Cast<BaseItem>().ToArray();
                                foreach (var item in items)
                                {
                                    if (item.FilePath.FullPathEnc.StartsWith(folderFullPath))
                                    {
                                        item.IsFileMissingInFS = !this.mFileSystem.FileExists(item.FilePath);
                                    }
                                }
                                this.mDirectoryInfoCache.Remove(folderFullPath);
                            }
                        }, "Error while modifying ItemsContainer!").Wait();
                    }     
                                   
                }).ContinueOnDefaultContext().OnError(ex =>
                {
                    // IOException is logged only at debug level; any other failure of the pass is
                    // logged as an error.
                    if (ex is IOException)
                    {
                        Log.Debug(ex, "Error while synchronizing repositories");
                    }
                    else
                    {
                        Log.Error(ex, "Error while synchronizing repositories");
                    }
                });
            }


            /// <summary>
            /// A cached folder is rescanned only when its last-write or creation time differs from
            /// the snapshot, and it is then removed from the leftover copy. An uncached folder is
            /// always rescanned. In both cases the cache is refreshed afterwards with the current
            /// times.
            /// </summary>
            private void SyncContainerWithFolder(string folderFullPath, Dictionary<string, DirectoryInfoCache> directoriesLastWriteTimes)
            {
                var relativePath = FileSystemPathEncoder.EncodeDirectoryPath(folderFullPath);
                DirectoryInfoCache info;
                if (directoriesLastWriteTimes.TryGetValue(relativePath, out info))
                {
                    var dinfo = mFileSystem.GetDirectoryInfo(folderFullPath);
                    var lastWriteTime = dinfo.TryGetLastWriteTime();
                    var creationTime = dinfo.TryGetCreationTime();

                    //sync only if directory time has changed
                    if (!lastWriteTime.Equals(info.LastWriteTime) || !creationTime.Equals(info.CreationTime))
                        SyncItemsFromContainerWithFolderAsync(folderFullPath);

                    directoriesLastWriteTimes.Remove(relativePath);
                }
                else
                {
                    SyncItemsFromContainerWithFolderAsync(folderFullPath);
                }

                UpdateRepositoryLastWriteTime(folderFullPath);
            }

            private void SyncItemsFromContainerWithFolderAsync(string folderFullPath)
            {
                mSupplyAction.mItemsContainerTasksManager.StartContainerTask(delegate(ItemsContainer container, CancellationToken ct)
                {
                    // Looks only at items directly in this folder (false excludes subfolders).
                    // ToDictionary requires each of these items to have a distinct FilePath.
                    var itemsLookup = container.GetItemsFromDirectory(folderFullPath.ToDirectoryPath(), false).ToDictionary(itm => itm.FilePath);

                    var filter = FilesFilter.FromString(mSupplyAction.mTypeSystem.GlobalFileTypesList);
                    var ignoreListFilter = FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList);
                    // Enumerates files of the listed types in the top folder only. Each match
                    // either clears a known item's missing flag and checks it off, or is passed to
                    // HandleFileAddedInFS as a new file.
                    mFileSystem.SafelyEnumerateFiles(folderFullPath, filter, ignoreListFilter, SearchOption.TopDirectoryOnly, delegate(IFileInfo fileInfo)
                    {
                        var filePath = fileInfo.FullName.ToFilePath();
                        BaseItem item = null;
                        if (itemsLookup.TryGetValue(filePath, out item))
                        {
                            item.IsFileMissingInFS = false;
                            itemsLookup.Remove(item.FilePath);
                        }
                        else
                        {
                            //file found in the filesystem, but not in the container
                            //file was created in fs in the mean time, and fs does not (yet) monitor file
                            HandleFileAddedInFS(container, filePath);
                        }
                    });


                    //some files where in the temporary list and where not found in the filesystem, remove them
                    foreach (var itemEntry in itemsLookup.Values)
                    {
                        // Items still in the lookup were not found on disk and are treated as
                        // deleted, which may keep them if they are catalogued.
                        HandleItemDeletedFromFS(container, itemEntry);
                    }
                }, "Error while modifying ItemsContainer!").Wait();
            }

            /// <summary>
            /// Records the folder's current times under its encoded path. The path is decoded back
            /// before querying, so the stored key and the queried directory stay consistent.
            /// </summary>
            private void UpdateRepositoryLastWriteTime(string repositoryFullPath)
            {
                var repositoryFullPathEnc = FileSystemPathEncoder.EncodeDirectoryPath(repositoryFullPath);
                var directoryInfo = mFileSystem.GetDirectoryInfo(FileSystemPathEncoder.DecodeDirectoryPath(repositoryFullPathEnc));

                var lastWriteTime = directoryInfo.TryGetLastWriteTime();
                var creationTime = directoryInfo.TryGetCreationTime();

                // Remove followed by Add overwrites an existing entry; Add alone would throw on a
                // duplicate key.
                this.mDirectoryInfoCache.Remove(repositoryFullPathEnc);
                this.mDirectoryInfoCache.Add(repositoryFullPathEnc, new DirectoryInfoCache(repositoryFullPathEnc, creationTime, lastWriteTime));
            }

            /// <summary>
            /// When resupplying, a non-forced sync rescans only folders whose times changed.
            /// Otherwise the worker only primes the cache with current times for every repository
            /// folder, without touching the container.
            /// </summary>
            private void OnSupplyStartedEventHandler(object sender, EventArgs e)
            {
                //Avoid potential asynchronous enumeration of all nested subfolders and files in case we already have all data saved in supply result
                if (mSupplyAction.State == ItemsSupplyActionState.ReSupplying)
                {
                    this.SyncContainerWithRepositories(false);
                }
                else
                {
                    mTaskFactory.StartNew(() =>
                    {
                        var searchOption = mIncludeChildRepositories ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                        foreach (var r in mRepositories)
                        {
                            // Unlike the sync pass, this priming enumeration applies no
                            // folder-name ignore list.
                            mFileSystem.SafelyEnumerateDirectories(r.DirectoryPath.FullPath, searchOption, delegate(string folderFullPath)
                            {
                                var relativePath = folderFullPath;
                                var relativePathEnc = FileSystemPathEncoder.EncodeDirectoryPath(folderFullPath);
                                var sinfo = mFileSystem.GetDirectoryInfo(relativePath);
                                var lastWriteTime = sinfo.TryGetLastWriteTime();
                                var creationTime = sinfo.TryGetCreationTime();
                                
                                // Overwrites any existing entry for the folder, as in
                                // UpdateRepositoryLastWriteTime.
                                this.mDirectoryInfoCache.Remove(relativePathEnc);
                                this.mDirectoryInfoCache.Add(relativePathEnc, new DirectoryInfoCache(relativePathEnc, creationTime, lastWriteTime));
                            });
                        }
                    });
                }
            }

            

        }


    }
}
