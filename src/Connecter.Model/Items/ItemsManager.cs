/*
 * Serves as the shared entry point for item operations. Each public operation usually checks a
 * permission, builds a parameter object and an action, and hands the action to the execution
 * manager. Locks and semaphores bound how many operations of each kind run together. The rename,
 * delete, move and copy operations take one global async lock, and so do the handlers for file
 * created, renamed and deleted events, so those events are applied only after a running operation
 * has finished. Repository enumeration waits until LoadCataloguedItemsAsync has completed, so that
 * call must come first.
 */
using sybelio;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Linq;
using Connecter;
using Connecter.DataAccess;
using Connecter.Diagnostics;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Threading;
using Connecter.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Shared creation policy with a single export means the composition container hands out one
    /// instance per container, so the message bus handlers registered in the constructor are
    /// registered once per container rather than once per consumer.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsManager))]
    public class ItemsManager : IItemsManager
    {
        #region Private fields

        // Avoid overloading 
        private const int MaxActionConcurrencyCount = 20;
        /// <summary>
        /// Only four tag, untag or untag-from-all operations may hold a slot at once; a fifth
        /// caller waits in AcquireSlotAsync until one of them leaves its using block.
        /// </summary>
        private const int MaxTagUntagItemActionsCount = 4;
        /// <summary>
        /// A count of one makes UpdateFileDescriptionAsync fully serial: only one item's file
        /// description is refreshed at a time across all callers.
        /// </summary>
        private const int MaxUpdateFileDescriptionSemaphoreCount = 1;

        private readonly IItemsCache mItemsCache;
        private readonly IFileSystem mFileSystem;
        private readonly IItemsFactory mItemsFactory;
        private readonly IMaxFilesManager mMaxFilesManager;
        private readonly IC4dFilesManager mC4dFilesManager;
        private readonly IRevitFilesReader mRevitFilesReader;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly ITransactionManager mTransactionManager;
        private readonly IConcurrencyManager mConcurrencyManager;
        private readonly IItemPathChangeService mItemPathChangeService;
        private readonly IItemAttributesContainer mItemAttributesContainer;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly ICachedFileInfoDataProvider mCachedFileInfoProvider;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly IItemsActionExecutionManager mActionExecutionManager;
        private readonly FileFormatDataUpdater mFileFormatDataUpdater;
        /// <summary>
        /// Completed by LoadCataloguedItemsAsync in its finally block, whether loading succeeds or
        /// throws, and awaited by EnumerateItemsFromRepositoryAsync. If loading is never started,
        /// enumeration waits forever.
        /// </summary>
        private readonly TaskCompletionSource<bool> mCataloguedItemsLoadTaskCS;

        /// <summary>
        /// Lets only one star or unstar action run at a time; both operations share this lock and
        /// mItemsStarUnstarSemaphore.
        /// </summary>
        private readonly AsyncLock mStarUnstarMultipleItemsLock = new AsyncLock();
        /// <summary>
        /// Lets only one hide or unhide action run at a time; both operations share this lock and
        /// mItemsHideUnhideSemaphore.
        /// </summary>
        private readonly AsyncLock mHideUnhideMultipeItemsLock = new AsyncLock();
        /// <summary>
        /// Global lock held by RenameItemInFSAsync, DeleteItemFromFSAsync,
        /// MoveItemToRepositoryInFSAsync, CopyItemToRepositoryInFSAsync and by the created, renamed
        /// and deleted file event handlers. A file event is therefore never processed while one of
        /// those operations is still running.
        /// </summary>
        private readonly AsyncLock mFileSystemOperationsLock = new AsyncLock();

        /// <summary>
        /// Used through AcquireSlotAsync inside using blocks, so the slot is held for exactly the
        /// body of the block.
        /// </summary>
        private readonly SemaphoreSlim mTagUntagItemsSemaphor = new SemaphoreSlim(MaxTagUntagItemActionsCount);
        /// <summary>
        /// Caps callers of StarItemsAsync and UnstarItemsAsync at twenty. Those twenty then queue
        /// on mStarUnstarMultipleItemsLock, and later callers wait here.
        /// </summary>
        private readonly SemaphoreSlim mItemsStarUnstarSemaphore = new SemaphoreSlim(MaxActionConcurrencyCount);
        private readonly SemaphoreSlim mItemsHideUnhideSemaphore = new SemaphoreSlim(MaxActionConcurrencyCount);
        private readonly SemaphoreSlim mItemDescriptionSemaphore = new SemaphoreSlim(MaxActionConcurrencyCount);
        /// <summary>
        /// With its count of one, this semaphore serializes file description refreshes.
        /// </summary>
        private readonly SemaphoreSlim mUpdateFileDescriptionSemaphore = new SemaphoreSlim(MaxUpdateFileDescriptionSemaphoreCount);

        /// <summary>
        /// These two read-only switches are fixed at construction. The first selects the parallel
        /// enumerator and is also written into the statistics label. The second is passed twice to
        /// the statistics collector.
        /// </summary>
        private readonly bool mUseParallelItemsEnumerator = true;
        private readonly bool mCollectFileSystemEnumeratorStatistics = false;

        #endregion

        #region Constructors

        [ImportingConstructor]
        public ItemsManager(
            IItemsCache itemsCache,
            IFileSystem fileSystem,
            IItemsFactory itemsFactory,
            IPermissionsManager permissionsManager,
            ICachedFileInfoDataProvider cachedFileInfoProvider,
            IMaxFilesManager maxFilesManager,
            IC4dFilesManager c4dFilesManager,
            IRevitFilesReader revitFilesReader,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ITransactionManager transactionManager,
            IItemAttributesContainer itemAttributesContainer,
            ICataloguedItemsContainer cataloguedItemsContainer,
            IConcurrencyManager concurrencyManager,
            IItemsActionExecutionManager actionExecutionManager,
            IItemPathChangeService itemPathChangeService,
            ICachedRevitFileInfoDataProvider cachedRevitFileInfoDataProvider)
        {
            // Only the dependencies this class uses later are stored.
            // cachedRevitFileInfoDataProvider is handed straight to FileFormatDataUpdater and not
            // kept.
            mItemsCache = itemsCache;
            mFileSystem = fileSystem;
            mItemsFactory = itemsFactory;
            mPermissionsManager = permissionsManager;
            mMaxFilesManager = maxFilesManager;
            mC4dFilesManager = c4dFilesManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mCachedFileInfoProvider = cachedFileInfoProvider;
            mTransactionManager = transactionManager;
            mItemAttributesContainer = itemAttributesContainer;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mItemPathChangeService = itemPathChangeService;
            mConcurrencyManager = concurrencyManager;
            mRevitFilesReader = revitFilesReader;
            mActionExecutionManager = actionExecutionManager;
            // File format updates are delegated entirely to this helper. UpdateFileFormatDataAsync
            // forwards to it without taking any of this class's locks.
            mFileFormatDataUpdater = new FileFormatDataUpdater(
                mFileSystem,
                mMaxFilesManager,
                mC4dFilesManager,
                mRevitFilesReader,
                mCachedFileInfoProvider,
                cachedRevitFileInfoDataProvider);

            // Created incomplete; only LoadCataloguedItemsAsync completes it, and enumeration
            // depends on that.
            mCataloguedItemsLoadTaskCS = new TaskCompletionSource<bool>();

            // Subscriptions are made on the static MessageBus as soon as the instance exists. From
            // then on, repository messages and file system events can reach the handlers below,
            // even before catalogued items have been loaded.
            MessageBus.RegistedMessageHandler<RepositoryRemovedMessage>(OnRepositoryRemovedMessageHandler);
            MessageBus.RegistedMessageHandler<RepositoryFullPathChangedMessage>(OnRepositoryFullPathChangedMessageHandler);
            MessageBus.RegisterEventHandler<Connecter.IO.FileRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<Connecter.IO.FileCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<Connecter.IO.FileDeletedFromFS>(OnItemDeletedFromFSFSDomainEventHandler);
            MessageBus.RegisterEventHandler<Connecter.IO.FileLastWriteTimeChangedInFS>(OnItemLastWriteChangedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryBranchMissingStateChanged>(OnRepositoryBreanchMissingStateChangedDomainEventHandler);
        }

        #endregion

        #region Public API implementation

        /// <summary>
        /// Builds a three-part answer about a path: whether it lies under a root repository,
        /// whether it is catalogued there, and whether the file exists on disk.
        /// </summary>
        public async Task<ItemPathInfo> GetItemPathInfoAsync(FilePath filePath)
        {
            ItemPathInfo result = new ItemPathInfo(filePath);

            await mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) =>
            {
                var repoDataProvider = queryContext.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>();

                // Containment is a plain prefix test on the encoded full path against every root
                // repository, so one match is enough.
                result.IsContained = repoDataProvider.Exists((r) => filePath.FullPathEnc.StartsWith(r.FullPathEnc));

                // IsCatalogued is looked up only for contained paths; for any other path it keeps
                // the default that ItemPathInfo gives it.
                if (result.IsContained)
                {
                    var itemsDataProvider = queryContext.GetDataProvider<IReadOnlyItemsDataProvider>();
                    result.IsCatalogued = itemsDataProvider.ExistsWithPath(filePath, true);
                }
            })
            .ConfigureAwait(continueOnCapturedContext: false);

            // The disk check runs after the workspace query and independently of it, so ExistsInFS
            // is set even for paths outside every repository.
            result.ExistsInFS = mFileSystem.FileExists(filePath);

            return result;
        }

        /// <summary>
        /// Searches only the in-memory catalogued items container, with a linear scan on a thread
        /// pool thread. If no item has the ID, the result is null; the database is not consulted.
        /// </summary>
        public Task<IBaseItem> GetItemByIDAsync(long id)
        {
            return Task.Run<IBaseItem>(() =>
            {
                return mCataloguedItemsContainer.EnumerateItems().FirstOrDefault(i => i.ID == id);
            });
        }

        /// <summary>
        /// Looks up the item in the in-memory container first. If it is absent, the method reads
        /// the entity by Guid from the workspace and builds an item from it inside a concurrent
        /// transaction that is committed. The result is null when neither source knows the Guid.
        /// </summary>
        public Task<IBaseItem> GetItemByGuidAsync(Guid guid)
        {
            return Task.Run<IBaseItem>(async () =>
            {
                IBaseItem item = mCataloguedItemsContainer.EnumerateItems().FirstOrDefault(i => i.Guid == guid);
                if (item == null)
                {
                    ItemEntity itemEntity = null;

                    itemEntity = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync<ItemEntity>((queryCtx) =>
                    {
                        // ItemLoadOptions.None is passed, so only the basic entity is requested,
                        // and item creation below works from that.
                        return queryCtx.GetDataProvider<IReadOnlyItemsDataProvider>().FindByGuid(guid, ItemLoadOptions.None);
                    })
                    .ConfigureAwait(continueOnCapturedContext: false);

                    if (itemEntity != null)
                    {
                        await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, (tx) =>
                        {
                            // The item is created through the factory inside the transaction, so
                            // creating it takes part in the committed transaction rather than only
                            // building an object in memory.
                            item = mItemsFactory.CreateItemFromEntity(tx, itemEntity);

                        })
                        .ConfigureAwait(continueOnCapturedContext: false);
                    }
                }

                return item;
            });
        }

        /// <summary>
        /// Both GetItemFor overloads are pure pass-throughs to the factory; no lock or permission
        /// check is applied here.
        /// </summary>
        public IBaseItem GetItemFor(FilePath filePath)
        {
            return mItemsFactory.GetItemFor(filePath);
        }

        public IBaseItem GetItemFor(IFileInfo fileInfo)
        {
            return mItemsFactory.GetItemFor(fileInfo);
        }

        public async Task CatalogueItemAsync(IBaseItem item)
        {
            // An item that is already catalogued is left alone and no action is run. Unlike most
            // operations here, this method makes no VerifyPermissions call of its own; the
            // permissions manager is only passed to the action.
            if (!item.IsCatalogued)
            {
                CatalogueItemActionParams actionParams = new CatalogueItemActionParams(item);
                CatalogueItemAction catalogueAction = new CatalogueItemAction(
                    mTransactionManager,
                    mPermissionsManager,
                    mWorkspaceServiceProvider,
                    actionParams);

                await mActionExecutionManager.ExecuteActionAsync(catalogueAction)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Runs the load action directly rather than through the execution manager.
        /// </summary>
        public async Task LoadCataloguedItemsAsync()
        {
            try
            {
                LoadCataloguedItemsAction loadAction = new LoadCataloguedItemsAction(
                    mItemsFactory,
                    mTransactionManager,
                    mWorkspaceServiceProvider,
                    mItemAttributesContainer,
                    mCataloguedItemsContainer);

                await loadAction.ExecuteAsync()
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                // Completing the source in finally means waiting enumerations are released even if
                // loading failed. SetResult may be called only once, so this method is meant to
                // run a single time per instance.
                mCataloguedItemsLoadTaskCS.SetResult(true);
            }
        }

        /// <summary>
        /// Builds an enumerator configured with the path, options, cancellation token, statistics
        /// collector and handler. It waits for the catalogued items load to finish, then starts the
        /// enumerator. The handler receives items in batches as IEnumerable sequences.
        /// </summary>
        public async Task EnumerateItemsFromRepositoryAsync(
            DirectoryPath repositoryPath,
            RepositoryEnumerationOptions options,
            CancellationToken cancellation,
            Action<IEnumerable<IBaseItem>> handler)
        {
            // With the switch set to true, the label is "Parallel" and the parallel enumerator
            // below is chosen.
            string type = mUseParallelItemsEnumerator ? "Parallel" : "Sequential";
            RepositoryItemsEnumerationStatisticsCollector stats = new RepositoryItemsEnumerationStatisticsCollector(
                type,
                mCollectFileSystemEnumeratorStatistics,
                mCollectFileSystemEnumeratorStatistics);

            IRepositoryItemsEnumerator itemEnumerator = null;
            if (mUseParallelItemsEnumerator)
            {
                itemEnumerator = new ParallelRepositoryItemsEnumerator(
                    mFileSystem,
                    mItemsFactory,
                    mCataloguedItemsContainer,
                    repositoryPath.FullPath,
                    options,
                    cancellation,
                    stats,
                    handler);
            }
            else
            {
                itemEnumerator = new SequentialRepositoryItemsEnumerator(
                    mFileSystem,
                    mItemsFactory,
                    mCataloguedItemsContainer,
                    repositoryPath.FullPath,
                    options,
                    cancellation,
                    stats,
                    handler);
            }

            // The status check skips the await once loading has completed normally. In every other
            // state, the method awaits the task until LoadCataloguedItemsAsync completes it.
            if (mCataloguedItemsLoadTaskCS.Task.Status != TaskStatus.RanToCompletion)
            {
                await mCataloguedItemsLoadTaskCS.Task
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

            await itemEnumerator.StartAsync()
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// VerifyPermissions runs before any action is built. Unlike the rename, delete, move and
        /// copy operations, relocation does not take mFileSystemOperationsLock.
        /// </summary>
        public async Task RelocateItemAsync(IBaseItem item, FilePath newItemPath)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.RelocateItem);

            var actionParams = new RelocateItemActionParams(item, newItemPath);
            var action = new RelocateItemAction(
                mFileSystem,
                mItemsCache,
                mTransactionManager,
                mPermissionsManager,
                mItemPathChangeService,
                mWorkspaceServiceProvider,
                actionParams);

            await mActionExecutionManager.ExecuteActionAsync(action)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// The permission is verified first, then the target is resolved from its path, then the
        /// merge runs through the execution manager.
        /// </summary>
        public async Task MergeItemsAsync(IBaseItem source, FilePath targetItemPath)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.MergeItems);

            // The target item is resolved from the path through the factory, as the concrete
            // BaseItem that the merge action needs.
            BaseItem targetItem = await mItemsFactory.GetItemForAsync(targetItemPath)
                .ConfigureAwait(continueOnCapturedContext: false);

            MergeItemsAction mergeItemsAction = new MergeItemsAction(
                mFileSystem,
                mItemsFactory,
                mPermissionsManager,
                mTransactionManager,
                mWorkspaceServiceProvider,
                new MergeItemsActionParams(source, targetItem));

            await mActionExecutionManager.ExecuteActionAsync(mergeItemsAction)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// All given items go into one parameter object, so they are uncatalogued by a single
        /// action.
        /// </summary>
        public async Task UncatalogueItemsAsync(IEnumerable<IBaseItem> items)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.UncatalogueItems);

            UncatalogueItemsAction uncatalogueItemsAction = new UncatalogueItemsAction(
                mTransactionManager,
                mPermissionsManager,
                mWorkspaceServiceProvider,
                new UncatalogueItemsActionParams(items));

            await mActionExecutionManager.ExecuteActionAsync(uncatalogueItemsAction)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Rating is not serialized by any lock or semaphore in this class; concurrency control, if
        /// any, is left to the action and the execution manager.
        /// </summary>
        public async Task RateItemAsync(IBaseItem item, ItemRating rating)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.RateItems);

            RateItemAction rateItemAction = new RateItemAction(
                                mTransactionManager,
                                mPermissionsManager,
                                mWorkspaceServiceProvider,
                                new RateItemActionParams(item, rating));

            await mActionExecutionManager.ExecuteActionAsync(rateItemAction)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// The permission is checked before the global file lock is requested. The lock is held
        /// while the action runs, so rename events raised by this rename are handled only after the
        /// action has returned.
        /// </summary>
        public async Task RenameItemInFSAsync(IBaseItem item, FileName newName)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.RenameItemInFS);

            using (var globalFileOperationLock = await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                RenameItemInFSActionParams actionParams = new RenameItemInFSActionParams(item, newName);
                RenameItemInFSAction action = new RenameItemInFSAction(
                    mFileSystem,
                    mItemsCache,
                    mTransactionManager,
                    mPermissionsManager,
                    mItemPathChangeService,
                    mWorkspaceServiceProvider,
                    actionParams);

                await mActionExecutionManager.ExecuteActionAsync(action)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }

        }

        /// <summary>
        /// Uses the same pattern as rename. Holding the global lock during the delete means the
        /// deleted-file handler, which also takes this lock, re-checks the disk only after the
        /// deletion has completed.
        /// </summary>
        public async Task DeleteItemFromFSAsync(IBaseItem item, bool moveToRecycleBin)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.DeleteItemInFS);

            using (var globalFileOperationLock = await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                DeleteItemFromFSAction deleteItemAction = new DeleteItemFromFSAction(
                    mFileSystem,
                    mTransactionManager,
                    mPermissionsManager,
                     mWorkspaceServiceProvider,
                    new DeleteItemFromFSActionParams(item, moveToRecycleBin));

                await mActionExecutionManager.ExecuteActionAsync(deleteItemAction)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Returns the execution manager's ItemResult while the global file lock is held. The lock
        /// is released only after the result has been produced.
        /// </summary>
        public async Task<ItemResult> MoveItemToRepositoryInFSAsync(
            IBaseItem item,
            DirectoryPath repositoryPath,
            MoveItemToRepositoryOptions options)
        {
            // The permission checked here is DeleteItemInFS, the same value used by
            // DeleteItemFromFSAsync.
            mPermissionsManager.VerifyPermissions(ItemPermissions.DeleteItemInFS);

            using (var globalFileOperationLock = await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                MoveItemToRepositoryInFSActionParams actionParams = new MoveItemToRepositoryInFSActionParams(
                    item,
                    repositoryPath,
                    options);

                MoveItemToRepositoryInFSAction moveAction = new MoveItemToRepositoryInFSAction(
                    mFileSystem,
                    mItemsCache,
                    mTransactionManager,
                    mPermissionsManager,
                    mItemPathChangeService,
                    mWorkspaceServiceProvider,
                    actionParams);

                return await mActionExecutionManager.ExecuteActionAsync(moveAction)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Copy follows the same flow as move. It gives the action the items factory instead of the
        /// items cache and path change service.
        /// </summary>
        public async Task<ItemResult> CopyItemToRepositoryInFSAsync(
            IBaseItem item,
            DirectoryPath repositoryPath,
            CopyItemToRepositoryOptions options)
        {
            // The permission checked here is DeleteItemInFS, the same value used by the delete and
            // move operations.
            mPermissionsManager.VerifyPermissions(ItemPermissions.DeleteItemInFS);

            using (var globalFileOperationLock = await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                CopyItemToRepositoryInFSActionParams actionParams = new CopyItemToRepositoryInFSActionParams(
                    item,
                    repositoryPath,
                    options);

                CopyItemToRepositoryInFSAction copyAction = new CopyItemToRepositoryInFSAction(
                    mFileSystem,
                    mItemsFactory,
                    mTransactionManager,
                    mPermissionsManager,
                    mWorkspaceServiceProvider,
                    actionParams);

                return await mActionExecutionManager.ExecuteActionAsync(copyAction)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// The action receives the catalogued items container and the file system, then works
        /// across the whole catalogue rather than a given item list.
        /// </summary>
        public async Task UncatalogueAllMissingItemsAsync()
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.UncatalogueItems);

            DeleteAllMissingItemsAction uncatalogueAction = new DeleteAllMissingItemsAction(
                mFileSystem,
                mTransactionManager,
                mPermissionsManager,
                mCataloguedItemsContainer,
                mWorkspaceServiceProvider);

            await mActionExecutionManager.ExecuteActionAsync(uncatalogueAction)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Waits for a semaphore slot first, then for the star/unstar lock. The slot is released in
        /// finally, so it is freed even if taking the lock or running the action throws.
        /// </summary>
        public async Task<IEnumerable<ItemCommandResult>> StarItemsAsync(IEnumerable<IBaseItem> items)
        {
            await mItemsStarUnstarSemaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);

            try
            {
                using (var concurrentActionLock = await mStarUnstarMultipleItemsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    StarItemsAction starItemsAction = new StarItemsAction(
                                    mTransactionManager,
                                    mPermissionsManager,
                                    mItemAttributesContainer,
                                    mWorkspaceServiceProvider,
                                    new StarItemsActionParams(items));

                    return await mActionExecutionManager.ExecuteActionAsync(starItemsAction)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                mItemsStarUnstarSemaphore.Release();
            }
        }

        /// <summary>
        /// Takes the same semaphore and lock as StarItemsAsync, in the same order, so a star and an
        /// unstar never run at the same time.
        /// </summary>
        public async Task<IEnumerable<ItemCommandResult>> UnstarItemsAsync(IEnumerable<IBaseItem> items)
        {
            await mItemsStarUnstarSemaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            
            try
            {
                using (var concurrentActionLock = await mStarUnstarMultipleItemsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    UnstarItemsAction unstarItemsAction = new UnstarItemsAction(
                                    mTransactionManager,
                                    mPermissionsManager,
                                    mItemAttributesContainer,
                                    mWorkspaceServiceProvider,
                                    new UnstarItemsActionParams(items));

                    return await mActionExecutionManager.ExecuteActionAsync(unstarItemsAction)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                mItemsStarUnstarSemaphore.Release();
            }
        }

        /// <summary>
        /// Takes the hide/unhide semaphore and then the hide/unhide lock, mirroring the star
        /// operations. The semaphore is freed in finally even when the action throws.
        /// </summary>
        public async Task<IEnumerable<ItemCommandResult>> HideItemsAsync(IEnumerable<IBaseItem> items)
        {
            await mItemsHideUnhideSemaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                using (var concurrentActionLock = await mHideUnhideMultipeItemsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    HideItemsAction hideItemsAction = new HideItemsAction(
                        mTransactionManager,
                        mPermissionsManager,
                        mItemAttributesContainer,
                        mWorkspaceServiceProvider,
                        new HideItemsActionParams(items));

                    return await mActionExecutionManager.ExecuteActionAsync(hideItemsAction)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                mItemsHideUnhideSemaphore.Release();
            }
        }

        /// <summary>
        /// Takes the same semaphore and lock as HideItemsAsync, in the same order, so hide and
        /// unhide actions on any items run one at a time.
        /// </summary>
        public async Task<IEnumerable<ItemCommandResult>> UnhideItemsAsync(IEnumerable<IBaseItem> items)
        {
            await mItemsHideUnhideSemaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                using (var concurrentActionLock = await mHideUnhideMultipeItemsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    UnhideItemsAction unhideItemsAction = new UnhideItemsAction(
                           mTransactionManager,
                           mPermissionsManager,
                           mItemAttributesContainer,
                           mWorkspaceServiceProvider,
                           new UnhideItemsActionParams(items));

                    return await mActionExecutionManager.ExecuteActionAsync(unhideItemsAction)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                mItemsHideUnhideSemaphore.Release();
            }
        }

        /// <summary>
        /// Takes two levels of control in order: a slot among twenty description updates, then a
        /// per-item lock from the concurrency manager. Two updates to the same item are serialized,
        /// while updates to different items are limited only by the semaphore.
        /// </summary>
        public async Task SetItemDescriptionAsync(IBaseItem item, string description)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.UpdateDescription);

            await mItemDescriptionSemaphore.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                // The per-item lock is disposed before the semaphore slot is released in finally,
                // so the locks are released in the reverse of the order they were acquired.
                using (var itemSemaphore = await mConcurrencyManager.AcquireLockForItemAsync(item).ConfigureAwait(continueOnCapturedContext: false))
                {
                    SetItemDescriptionActionParams actionParams = new SetItemDescriptionActionParams(item, description);

                    SetItemDescriptionAction setItemDescriptionAction = new SetItemDescriptionAction(
                        mTransactionManager,
                        mPermissionsManager,
                        mWorkspaceServiceProvider,
                        actionParams);

                    await mActionExecutionManager.ExecuteActionAsync(setItemDescriptionAction)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            finally
            {
                mItemDescriptionSemaphore.Release();
            }
        }

        /// <summary>
        /// The permission is checked before waiting for one of the four tag slots, and the
        /// TagItemsResult is returned while the slot is held.
        /// </summary>
        public async Task<TagItemsResult> TagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.AddItemsToTag);

            using (await mTagUntagItemsSemaphor.AcquireSlotAsync()
                    .ConfigureAwait(continueOnCapturedContext: false))
            {
                TagItemsAction tagItemsAction = new TagItemsAction(
                    mTransactionManager,
                    mPermissionsManager,
                    mWorkspaceServiceProvider,
                    new TagItemsActionParams(items, tag));

                return await mActionExecutionManager.ExecuteActionAsync(tagItemsAction)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Shares the four slots with tagging, so tag and untag operations together never exceed
        /// four at a time.
        /// </summary>
        public async Task UntagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.RemoveItemsFromTag);

            using (await mTagUntagItemsSemaphor.AcquireSlotAsync()
                    .ConfigureAwait(continueOnCapturedContext: false))
            {
                UntagItemsAction untagItemsAction = new UntagItemsAction(
                    mPermissionsManager,
                    mTransactionManager,
                    mWorkspaceServiceProvider,
                    new UntagItemsActionParams(items, tag));

                await mActionExecutionManager.ExecuteActionAsync(untagItemsAction)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        /// <summary>
        /// Takes the same four-slot semaphore as tagging, with the RemoveItemsFromTag permission.
        /// </summary>
        public async Task UntagItemFromAllTagsAsync(IBaseItem item)
        {
            mPermissionsManager.VerifyPermissions(ItemPermissions.RemoveItemsFromTag);

            using (await mTagUntagItemsSemaphor.AcquireSlotAsync()
                    .ConfigureAwait(continueOnCapturedContext: false))
            {
                UntagItemFromAllTagsAction action = new UntagItemFromAllTagsAction(
                    mPermissionsManager,
                    mTransactionManager,
                    mWorkspaceServiceProvider,
                    new UntagItemFromAllTagsActionParams(item));

                await mActionExecutionManager.ExecuteActionAsync(action)
                    .ConfigureAwait(continueOnCapturedContext: false);
            }
        }

        public Task UpdateFileFormatDataAsync(IBaseItem item, CancellationToken cancellation)
        {
            return mFileFormatDataUpdater.UpdateFileFormatDataAsync(item, cancellation);
        }

        /// <summary>
        /// Refreshes the item's file description synchronously while the single slot is held.
        /// </summary>
        public async Task UpdateFileDescriptionAsync(IBaseItem item, CancellationToken cancellation)
        {
            using (await mUpdateFileDescriptionSemaphore.AcquireSlotAsync().ConfigureAwait(continueOnCapturedContext: false))
            {
                item.FileDescription.Refresh();
            }
        }

        #endregion Public API implemenration

        #region Private methods

        #region Domain event handlers

        /// <summary>
        /// Runs inside the transaction carried by the message and neither commits nor disposes it.
        /// Every cached item whose path lies in the removed repository has its attributes cleared
        /// first and is then uncatalogued.
        /// </summary>
        private void OnRepositoryRemovedMessageHandler(RepositoryRemovedMessage message)
        {
            ITransaction tx = message.Transaction;
            // Where is lazy, so the cache is filtered while the foreach runs, not when this
            // statement executes.
            var itemsInRepo = mItemsCache.Items.Where((i) =>
            {
                return i.FilePath.IsContainedInDirectory(message.Repository.DirectoryPath, true);
            });

            foreach (var item in itemsInRepo)
            {
                item.ClearAttributes(tx);
                item.Uncatalogue(tx);
            }
        }

        /// <summary>
        /// Forwards the old and new repository directories to the path change service within the
        /// message's transaction, leaving all item path rewriting to that service.
        /// </summary>
        private void OnRepositoryFullPathChangedMessageHandler(RepositoryFullPathChangedMessage message)
        {
            mItemPathChangeService.ChangeDirectoryPath(
                message.Transaction,
                message.OldRepositoryPath,
                message.Repository.DirectoryPath);
        }

        /// <summary>
        /// Despite the variable name, the handler only re-evaluates the missing flag of a cached
        /// item at the created path, from the current disk state; paths not in the cache are
        /// ignored.
        /// </summary>
        private async void OnItemCreatedInFSDomainEventHandler(Connecter.IO.FileCreatedInFS evnt)
        {
            // An exception escaping an async void method would not reach any caller, so every
            // failure here is caught and logged.
            try
            {
                using (var globalFileOperationLock = await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    BaseItem deletedFileOrDir = null;
                    if (mItemsCache.TryGetItem(evnt.FilePath, out deletedFileOrDir))
                    {
                        deletedFileOrDir.IsFileMissingInFS = !mFileSystem.FileExists(deletedFileOrDir.FilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling ItemCreatedInFS");
            }
        }

        /// <summary>
        /// Waits for the global file lock, then delegates to HandleItemRenamedInFSAsnc. A rename
        /// performed by RenameItemInFSAsync is therefore seen here only after that call's action
        /// has finished.
        /// </summary>
        private async void OnItemRenamedInFSDomainEventHandler(Connecter.IO.FileRenamedInFS evnt)
        {
            try
            {
                using (var globalFileOperationLock = await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    await HandleItemRenamedInFSAsnc(evnt)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling ItemRenamedInFS");
            }
        }

        /// <summary>
        /// Applies a file system rename to the model in its own concurrent transaction. Afterwards,
        /// the method refreshes the missing flags of the items at both the old and the new path.
        /// </summary>
        private async Task HandleItemRenamedInFSAsnc(Connecter.IO.FileRenamedInFS evnt)
        {
            using (ITransaction tx = await mTransactionManager.StartTransationAsync(Connecter.Model.TransationType.Concurrent)
                .ConfigureAwait(continueOnCapturedContext: false))
            {
                BaseItem itemOrDirOld = null;
                BaseItem itemOrDirNew = null;

                try
                {
                    // The model item is renamed only when the new name differs from its current
                    // name by letter case alone, for example a file renamed to differ only in
                    // case. Other renames change nothing in the model; they only update the
                    // missing flags below.
                    if(mItemsCache.TryGetItem(evnt.FilePath, out itemOrDirOld) && 
                        itemOrDirOld.FileName.IsOnlyCaseDifferent(evnt.NewName))
                    {
                        itemOrDirOld.ChangeFileName(tx, evnt.NewName);
                    }

                    // The item cached at the new path is looked up so its missing flag can be
                    // refreshed in finally.
                    mItemsCache.TryGetItem(evnt.NewFilePath, out itemOrDirNew);
                    // A commit happens even when neither item was found, in which case the
                    // transaction carries no change.
                    tx.Commit();
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while handling ItemRenamedInFSDomainEventHandler for {0}", itemOrDirOld.FilePath);
                }
                finally
                {
                    // Runs whether or not the transaction succeeded, so missing flags always
                    // follow the disk. For a case-only rename, the old item now holds the new name
                    // and should be found on disk.
                    if(itemOrDirOld != null)
                    {
                        itemOrDirOld.IsFileMissingInFS = !mFileSystem.FileExists(itemOrDirOld.FilePath);
                    }

                    if(itemOrDirNew != null)
                    {
                        itemOrDirNew.IsFileMissingInFS = !mFileSystem.FileExists(itemOrDirNew.FilePath);
                    }
                }
            }
        }

        /// <summary>
        /// Waits five seconds, then takes the global file lock, then checks the disk. An item is
        /// marked missing only if its file is still absent at that point; a file that was replaced
        /// within the window stays present.
        /// </summary>
        private async void OnItemDeletedFromFSFSDomainEventHandler(Connecter.IO.FileDeletedFromFS evnt)
        {
            try
            {
                // Let pending fs operation execute
                await Task.Delay(TimeSpan.FromSeconds(5)).ConfigureAwait(continueOnCapturedContext: false);
                using (var globalFileOperationLock = await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(continueOnCapturedContext: false))
                {
                    BaseItem deletedFileOrDir = null;
                    if (mItemsCache.TryGetItem(evnt.FilePath, out deletedFileOrDir))
                    {
                        deletedFileOrDir.IsFileMissingInFS = !mFileSystem.FileExists(deletedFileOrDir.FilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling ItemDeletedInFS");
            }
        }

        /// <summary>
        /// Runs synchronously and without the global file lock. Write-time changes for paths not in
        /// the cache are ignored.
        /// </summary>
        private void OnItemLastWriteChangedInFSDomainEventHandler(Connecter.IO.FileLastWriteTimeChangedInFS evnt)
        {
            BaseItem item = null;
            if (mItemsCache.TryGetItem(evnt.FilePath, out item))
            {
                item.FileDescription.Refresh();
            }
        }

        /// <summary>
        /// The event names the parent repository, and every cached item under it is updated.
        /// </summary>
        private void OnRepositoryBreanchMissingStateChangedDomainEventHandler(RepositoryBranchMissingStateChanged evnt)
        {
            IRepository repository = evnt.BranchParent;
            IEnumerable<BaseItem> allCachedItemsInRepo = mItemsCache.Items.Where((i) =>
            {
                return i.FilePath.IsContainedInDirectory(repository.DirectoryPath, true);
            });

            // When the repository itself is missing, every item in it is flagged missing without
            // touching the disk. Otherwise, each file is checked on disk individually.
            if (repository.IsMissingInFS)
            {
                foreach (var item in allCachedItemsInRepo)
                {
                    item.IsFileMissingInFS = true;
                }
            }
            else
            {
                foreach (var item in allCachedItemsInRepo)
                {
                    item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
                }
            }
        }

        #endregion Domain event handlers
        #endregion Private methods

    }
}
