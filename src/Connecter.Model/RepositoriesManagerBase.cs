/*
 * Keeps the application's tree of repository folders in step with the workspace store and the
 * disk. Queries go through the workspace query context. Repository changes run as action objects
 * under a transaction, gated by permission checks. Message bus handlers react to folder events on
 * disk. A semaphore caps child loading and syncing. mFileSystemOperationsLock serializes this
 * manager's own disk operations with the incoming disk-event handlers. LoadRootRepositoriesAsync
 * waits until a catalogued-items loaded or failed event has arrived. Renames made here are
 * remembered for a short time, so their echo from the disk is ignored.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Model.Repositories;
using Connecter.Threading;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Diagnostics = sybelio.Diagnostics;

namespace Connecter.Model
{
    /// <summary>
    /// Subclasses supply the path rules through IsPathSupported and ProcessRepositoryPath, and may
    /// add checks by overriding ValidateRootRepositoryPathAsync. Everything else here is shared.
    /// </summary>
    public abstract class RepositoriesManagerBase : IRepositoriesManager, IRepositoryFileSystemStateSynchronizer
    {
        /// <summary>
        /// Slot count for mRepositoryUpdatesSmaphor.
        /// </summary>
        private const int MaxConcurrentRepositoryUpdatesActionsCount = 2;
        /// <summary>
        /// Slot count for mRepoChildrenLoadSemaphor. Both child loading and
        /// SyncRepositoryWithFSAsync draw from this one pool, so at most eight of those run at once
        /// in total.
        /// </summary>
        private const int MaxConcurrentLoadChildRepositoriesActionsCount = 8;

        /// <summary>
        /// Lifetime given to each entry that RenameRepositoryInFSAsync adds to mRenameOperations.
        /// If the matching disk rename event arrives after the entry is gone, the event is handled
        /// as a rename made outside the application.
        /// </summary>
        private static TimeSpan RenameOperationsStoreTime = TimeSpan.FromSeconds(20);

        protected readonly IItemsCache mItemsCache;
        protected readonly IFileSystem mFileSystem;
        protected readonly ITagFactory mTagFactory;
        protected readonly IItemsFactory mItemsFactory;
        protected readonly Connecter.ISettingsManager mSettingsManager;
        protected readonly ICurrentStateService mStateService;
        protected readonly IRepositoriesTree mRepositoriesTree;
        protected readonly IRepositoryFactory mRepositoryFactory;
        protected readonly ITransactionManager mTransactionManager;
        protected readonly Connecter.IPermissionsManager mPermissionsManager;
        protected readonly IConcurrencyManager mConcurrencyManager;
        protected readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        protected readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly RepositoryAttributesHelper mRepositoryAttributesHelper;
        /// <summary>
        /// Renames started by this manager, as pairs of old and new path.
        /// OnRepositoryRenamedInFSDomainEventHandler removes a matching entry and skips the event,
        /// so a rename made here is not applied a second time.
        /// </summary>
        private readonly TemporaryCollection<RenameOperationInfo> mRenameOperations;
        /// <summary>
        /// Guards both the lazy load of mHiddenRepotoryPaths and the later updates made when a
        /// repository is hidden or shown.
        /// </summary>
        private readonly AsyncLock mGetHiddenRepositoriesLock = new AsyncLock();
        /// <summary>
        /// Completed by either catalogued-items event, loaded or failed, so
        /// LoadRootRepositoriesAsync goes on in both cases instead of waiting for good data.
        /// </summary>
        private readonly TaskCompletionSource<bool> mLoadCataloguedItemsTCS;
        /// <summary>
        /// Held by create, delete, rename, move and copy on disk, and by the created, deleted,
        /// renamed and full-path-changed event handlers. The event handlers therefore never run in
        /// the middle of one of this manager's own disk operations.
        /// </summary>
        private readonly AsyncLock mFileSystemOperationsLock = new AsyncLock();

        private readonly SemaphoreSlim mRepositoryUpdatesSmaphor;
        private readonly SemaphoreSlim mRepoChildrenLoadSemaphor;
        /// <summary>
        /// Recently used search supply actions, bounded by the settings value
        /// MaxNavigationActionsCount. SearchRepositoriesAsync reuses an entry when the search
        /// string is the same.
        /// </summary>
        private readonly FixedSizeQueue<object> mSupplyActionsCache;

        /// <summary>
        /// Null until the first GetHiddenRepositoryPathsAsync call loads it from the Hidden
        /// attribute rows. After that the hidden-changed handler keeps it current. It is immutable,
        /// so a returned list is never changed afterwards.
        /// </summary>
        private ImmutableList<DirectoryPath> mHiddenRepotoryPaths;

        /// <summary>
        /// Decides whether a path may be used as a repository. The rules differ for the cloud
        /// folder and belong to the subclass.
        /// </summary>
        public abstract bool IsPathSupported(string fullPath, bool forCloudFolder);
        /// <summary>
        /// Turns a requested path into the form stored for a repository. Add, move, relocate and
        /// merge all run the target path through this first.
        /// </summary>
        protected abstract DirectoryPath ProcessRepositoryPath(DirectoryPath path, bool forCloudFolder);

        public System.Windows.Media.Color DefaultRepositoryColor { get { return RepositoriesSettings.DefaultRepositoryColor; } }

        public RepositoriesManagerBase(
            IItemsCache itemsCache,
            IFileSystem fileSystem,
            ITagFactory tagFactory,
            IItemsFactory itemsFactory,
            Connecter.ISettingsManager settingsManager,
            ICurrentStateService stateService,
            IRepositoriesTree repositoriesTree,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ITransactionManager transactionManager,
            ICataloguedItemsContainer cataloguedItemsContainer,
            Connecter.IPermissionsManager permissionsManager,
            IRepositoryFactory repositoryFactory,
            IConcurrencyManager concurrencyManager)
        {
            mItemsCache = itemsCache;
            mFileSystem = fileSystem;
            mTagFactory = tagFactory;
            mItemsFactory = itemsFactory;
            mStateService = stateService;
            mSettingsManager = settingsManager;
            mRepositoriesTree = repositoriesTree;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mTransactionManager = transactionManager;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mPermissionsManager = permissionsManager;
            mRepositoryFactory = repositoryFactory;
            mConcurrencyManager = concurrencyManager;

            mRenameOperations = new TemporaryCollection<RenameOperationInfo>();
            // The queue capacity comes from settings at construction time, so later changes to
            // MaxNavigationActionsCount do not resize it.
            mSupplyActionsCache = new FixedSizeQueue<object>(settingsManager.MaxNavigationActionsCount, true);
            mLoadCataloguedItemsTCS = new TaskCompletionSource<bool>();

            // Star, hide, color and show-files attribute changes all go through this helper, and
            // UpdateRepositoryColorAction also receives it.
            mRepositoryAttributesHelper = new RepositoryAttributesHelper(mFileSystem, mTransactionManager, mConcurrencyManager, mWorkspaceServiceProvider);
            mRepoChildrenLoadSemaphor = new SemaphoreSlim(MaxConcurrentLoadChildRepositoriesActionsCount);
            mRepositoryUpdatesSmaphor = new SemaphoreSlim(MaxConcurrentRepositoryUpdatesActionsCount);

            // ReplayLastEvent lets the handler run even when the items finished loading
            // before this manager was built. Without it the wait in LoadRootRepositoriesAsync
            // could hang.
            MessageBus.RegisterEventHandler<CataloguedItemsLoaded>(OnCataloguedItemsLoadedDomainEventHandler, EventRegistrationOptions.ReplayLastEvent);
            MessageBus.RegisterEventHandler<CataloguedItemsLoadingFailed>(OnCataloguedItemsLoadingFailedDomainEventHandler, EventRegistrationOptions.ReplayLastEvent);
            // These handlers register without replay, so they see only events published after
            // construction.
            MessageBus.RegisterEventHandler<RepositoryIsHiddenChanged>(OnRepositoryIsHiddenChangedDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryRenamedInFS>(OnRepositoryRenamedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryCreatedInFS>(OnRepositoryCreatedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryDeletedInFS>(OnRepositoryDeletedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryFullPathChangedInFS>(OnRepositoryFullPathChangedInFSDomainEventHandler);
            MessageBus.RegisterEventHandler<RepositoryLastWriteTimeChangedInFS>(OnRepositoryLastWriteTimeChangedInFSDomainEventHandler);
        }

        /// <summary>
        /// Blocking form of ContainsPathAsync. It runs the same RepositoriesHelper.ContainsPath
        /// check as a synchronous workspace query.
        /// </summary>
        public bool ContainsPath(DirectoryPath path)
        {
            return mWorkspaceServiceProvider.StartWorkspaceQuery(ctx => RepositoriesHelper.ContainsPath(ctx, path));
        }

        public Task<bool> ContainsPathAsync(DirectoryPath path)
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => RepositoriesHelper.ContainsPath(ctx, path));
        }

        /// <summary>
        /// The interface's question, asked for a folder that is not the cloud folder.
        /// </summary>
        public bool IsPathSupported(string fullPath)
        {
            return IsPathSupported(fullPath, false);
        }

        /// <summary>
        /// Reads the first attribute row keyed CloudFolder. It returns DirectoryPath.Empty when
        /// there is no cloud folder, so callers compare against Empty, not null.
        /// </summary>
        public Task<DirectoryPath> GetCloudRepositoryPathAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx =>
            {
                IReadOnlyRepositoryAttributesDataProvider repositoryAttributesDataProvider = ctx.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>();
                RepositoryAttribute repositoryAttribute = repositoryAttributesDataProvider.FirstOrDefault(a => a.Attribute == RepositoryAttributeKeys.CloudFolder);

                return repositoryAttribute != null ? repositoryAttribute.GetDirectoryPath() : DirectoryPath.Empty;
            });
        }

        /// <summary>
        /// Builds a PathInfo in three stages. Cloud status comes from the in-memory tree, catalogue
        /// status from the store, and existence from the disk. Every flag refers to the processed
        /// path, not the path the caller passed in.
        /// </summary>
        public async Task<PathInfo> GetPathInfoAsync(DirectoryPath path)
        {
            // A path counts as cloud when it is the folder of a cloud repository already in the
            // tree, or lies below one. That choice picks the processing rules on the next line.
            bool forCloudFolder = mRepositoriesTree.ContainsRepository(r => r.IsCloudFolder && r.DirectoryPath.IsEqualToOrParentOf(path));

            DirectoryPath processedPath = ProcessRepositoryPath(path, forCloudFolder);

            PathInfo pathInfo = new PathInfo(processedPath);

            await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
            {
                IReadOnlyRootRepositoriesDataProvider rootRepositoriesDataProvider = queryContext.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>();

                bool rootRepositoryExists = rootRepositoriesDataProvider.ExistsWithPath(processedPath);

                // An exact root match sets all three flags and returns early. Otherwise the prefix
                // query and the catalogue lookup below would run for nothing.
                if (rootRepositoryExists == true)
                {
                    pathInfo.ContainsCataloguedItems = true;
                    pathInfo.IsContained = true;
                    pathInfo.IsRootRepository = true;

                    return;
                }

                // Contained means the encoded path begins with the encoded path of some root
                // repository, which is a plain string prefix test.
                pathInfo.IsContained = rootRepositoriesDataProvider.Exists(r => processedPath.FullPathEnc.StartsWith(r.FullPathEnc));

                // The catalogue lookup runs only for contained paths, so for other paths
                // ContainsCataloguedItems keeps its default value.
                if (pathInfo.IsContained == true)
                {
                    pathInfo.ContainsCataloguedItems = RepositoriesHelper.HasCataloguedItemsForRepository(queryContext, processedPath);
                }
            }).ConfigureAwait(false);

            // The disk is checked outside the query and in every case, including the early return
            // for a root.
            pathInfo.ExistsInFS = mFileSystem.DirectoryExists(processedPath);

            return pathInfo;
        }

        #region Commands

        /// <summary>
        /// True exactly when GetCloudRepositoryPathAsync would return something other than
        /// DirectoryPath.Empty, since both read the same CloudFolder attribute.
        /// </summary>
        public Task<bool> HasCloudRepositoryAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
            {
                IReadOnlyRepositoryAttributesDataProvider repositoryAttributesDataProvider = queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>();
                RepositoryAttribute repositoryAttribute = repositoryAttributesDataProvider.FirstOrDefault(a => a.Attribute == RepositoryAttributeKeys.CloudFolder);

                return repositoryAttribute != null;
            });
        }

        /// <summary>
        /// Runs the catalogue container lookup on a thread-pool thread so the caller is not
        /// blocked.
        /// </summary>
        public Task<bool> HasCataloguedItemsInRepositoryAsync(DirectoryPath path)
        {
            return Task.Run(() => mCataloguedItemsContainer.HasItemsFromFolder(path));
        }

        /// <summary>
        /// The base class accepts every path. AddRootRepositoryAsync awaits this before processing
        /// the path, so an override can stop the add by throwing. AddCloudRepositoryAsync does not
        /// call it.
        /// </summary>
        public virtual Task ValidateRootRepositoryPathAsync(DirectoryPath path, bool forCloudFolder)
        {
            return Task.Run(() => { });
        }

        public Task<IRepository> GetRepositoryAsync(DirectoryPath path)
        {
            // Gets the repository through the factory, not the tree, so a path not yet in the tree
            // still yields a repository object.
            return Task.Run(() => mRepositoryFactory.GetOrCreateRepository(path, RepositoryLoadOptions.None) as IRepository);
        }

        /// <summary>
        /// Looks for any Color attribute whose parent path begins with this repository's encoded
        /// path. That covers every descendant, not only direct children.
        /// </summary>
        public Task<bool> HasChildrenWithAssignedColorAsync(IRepository repo)
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
            {
                IReadOnlyRepositoryAttributesDataProvider repositoryAttributesDataProvider = queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>();

                return repositoryAttributesDataProvider.Exists(a => a.Attribute == RepositoryAttributeKeys.Color && a.ParentFullPathEnc.StartsWith(repo.DirectoryPath.FullPathEnc));
            });
        }

        /// <summary>
        /// Builds a bare Repository straight from the path. The factory, the tree and the store are
        /// not involved.
        /// </summary>
        public IRepository CreateDummyRepository(DirectoryPath path)
        {
            return Repository.Create(path);
        }

        #endregion

        #region Repository commands

        /// <summary>
        /// Loads all root rows from the store, applies their attributes, puts them in the tree and
        /// commits. The missing-on-disk flags are filled in afterwards on a background task.
        /// </summary>
        public async Task LoadRootRepositoriesAsync()
        {
            try
            {
                using (ITransaction tx = await mTransactionManager.StartTransationAsync(TransationType.Concurrent).ConfigureAwait(false))
                {
                    // Returns at once if the catalogue events have already fired. Otherwise this
                    // waits inside the open transaction until one of them does.
                    if (mLoadCataloguedItemsTCS.Task.Status != TaskStatus.RanToCompletion)
                        await mLoadCataloguedItemsTCS.Task.ConfigureAwait(false);

                    // Starts as an empty array, so an empty store still gives the tree a valid,
                    // empty set of roots.
                    Repository[] rootRepositories = Enumerable.Empty<Repository>().ToArray();

                    await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                    {
                        var repositories = queryContext.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>().GetAll();

                        if (repositories.Any())
                        {
                            var loadOptions = RepositoryLoadOptions.None;
                            rootRepositories = repositories.Select(e => mRepositoryFactory.GetOrCreateRootRepository(e.GetDirectoryPath(), false, loadOptions)).ToArray();

                            // One attribute lookup covers all roots, and SetValues applies the
                            // results to the repository objects inside the same transaction.
                            IEnumerable<RepositoryAttribute> repositoryAttributes = queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>().FindAttributes(rootRepositories);
                            repositoryAttributes.SetValues(rootRepositories, tx);
                        }

                    }).ConfigureAwait(false);

                    // The tree gets the roots before their disk status is known. The task below
                    // sets IsMissingInFS on the same objects later.
                    mRepositoriesTree.LoadRootRepositories(tx, rootRepositories);

                    //update missing repos
                    Task.Run(() =>
                    {
                        // Checks each root folder on the disk. A slow or unreachable drive delays
                        // only these flags, not the loading of the tree.
                        foreach (var r in rootRepositories)
                        {
                            r.IsMissingInFS = !mFileSystem.DirectoryExists(r.DirectoryPath);
                        }
                    })
                    .CaptureContext()
                    .OnError((ex) => sybelio.Diagnostics.Log.Error(ex, "Error while updating missing status of repositories"));

                    // Commits without waiting for the missing-status task, which can still be
                    // running, or can fail and only be logged.
                    tx.Commit();
                }
            }
            catch (Exception ex)
            {
                // Announces the failure on the bus and then rethrows, so both subscribers and the
                // awaiting caller learn of it.
                MessageBus.PublishEvent(new RootRepositoriesLoadingFailed(ex));
                throw;
            }
        }

        /// <summary>
        /// Each call builds a new StarredRepositoriesSupplyAction. Nothing is cached, unlike
        /// searches.
        /// </summary>
        public Task<IEnumerable<IRepository>> GetStarredRepositoriesAsync(CancellationToken cancellation)
        {
            var action = new StarredRepositoriesSupplyAction(mRepositoryFactory, mWorkspaceServiceProvider, cancellation);

            return action.ExecuteAsync();
        }

        public async Task<IEnumerable<DirectoryPath>> GetHiddenRepositoryPathsAsync(CancellationToken cancellation = new CancellationToken())
        {
            // The lock makes concurrent first callers run the store query only once, and keeps the
            // load from racing with the hidden-changed handler.
            using (await mGetHiddenRepositoriesLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
            {
                if (mHiddenRepotoryPaths == null)
                {
                    // Selects rows by the Hidden key alone. Hiding writes the key and unhiding
                    // deletes it, so the presence of the row is the flag.
                    var hiddenPaths = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext => queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>().Find(a => a.Attribute == RepositoryAttributeKeys.Hidden)).ConfigureAwait(false);
                    mHiddenRepotoryPaths = hiddenPaths.Select(p => p.GetDirectoryPath()).ToImmutableList();
                }
            }

            return mHiddenRepotoryPaths;
        }

        public async Task<SupplyResults<IRepository>> SearchRepositoriesAsync(string searchString, Subscription<SupplyResults<IRepository>> subscription)
        {
            // Reuses a cached action only when the search strings are equal by ordinal comparison.
            // A search differing only in case or spacing builds a new action.
            var searchAction = mSupplyActionsCache.OfType<SearchRepositoriesSupplyAction>().FirstOrDefault(
                                                       (a) => string.Equals(a.SearchString, searchString));

            if (searchAction == null)
            {
                // The folder ignore list is read from settings when the action is created, so a
                // cached action keeps the filter that applied at that time.
                searchAction = new SearchRepositoriesSupplyAction(mFileSystem, FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList), mStateService, mWorkspaceServiceProvider, mRepositoriesTree, mRepositoryFactory, searchString);
                mSupplyActionsCache.Enqueue(searchAction);
            }

            return await searchAction.ExecuteAsync(subscription).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the direct children of one repository. The attribute lookup, the load action and
        /// the branch update run under a single transaction.
        /// </summary>
        public async Task LoadChildRepositoriesAsync(IRepository repo)
        {
            // The wait happens before the try block, so the finally clause releases only a slot
            // that was actually acquired.
            await mRepoChildrenLoadSemaphor.WaitAsync().ConfigureAwait(false);

            try
            {
                using (ITransaction tx = await mTransactionManager.StartTransationAsync(TransationType.Concurrent).ConfigureAwait(false))
                {
                    IEnumerable<RepositoryAttribute> repositoryAttributeEntities;

                    try
                    {
                        repositoryAttributeEntities = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                            queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>().FindAttributes(repo.DirectoryPath, true)).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        sybelio.Diagnostics.Log.Error(ex, "Error while trying to get repository attributes while loading childred");
                        // A failed attribute query is logged and replaced by an empty set. The
                        // children still load, only without their stored attributes.
                        repositoryAttributeEntities = Enumerable.Empty<RepositoryAttribute>();
                    }

                    // The cast requires the concrete Repository type. Any other IRepository
                    // implementation throws InvalidCastException here.
                    Repository repository = (Repository)repo;
                    RepositoryProxy repoProxy = new RepositoryProxy(mFileSystem, repo);

                    // This is the same SyncObject that SynchRepositoryWithFSCore locks, so loading
                    // children and syncing with the disk never interleave for one repository.
                    lock (repository.SyncObject)
                    {
                        LoadChildRepositoriesAction loadChildrenAction = new LoadChildRepositoriesAction(mFileSystem, mRepositoryFactory, mCataloguedItemsContainer, repoProxy, repositoryAttributeEntities);

                        loadChildrenAction.Execute();

                        repoProxy.UpdateRepositoryBranch();
                    }

                    tx.Commit();
                }
            }
            finally
            {
                mRepoChildrenLoadSemaphor.Release();
            }
        }

        /// <summary>
        /// Walks down from repo along the names in subpath, loading the children at each level. For
        /// a subpath of two names it loads the root, the child named first and the grandchild named
        /// second: three levels, after which the loop stops.
        /// </summary>
        public async Task LoadChildRepositoriesAsync(IRepository repo, String subpath)
        {
            await mRepoChildrenLoadSemaphor.WaitAsync().ConfigureAwait(false);

            try
            {
                using (ITransaction tx = await mTransactionManager.StartTransationAsync(TransationType.Concurrent).ConfigureAwait(false))
                {
                    IEnumerable<RepositoryAttribute> repositoryAttributeEntities;

                    Repository branchRoot = (Repository)repo;
                    try
                    {
                        // Attributes are fetched once, for the branch root's path, and the same
                        // set is given to the load action at every level of the walk.
                        repositoryAttributeEntities = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
                            queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>().FindAttributes(branchRoot.DirectoryPath, true)).ConfigureAwait(false);
                    } 
                    catch (Exception ex)
                    {
                        sybelio.Diagnostics.Log.Error(ex, "Error while trying to get repository attributes while loading childred");
                        repositoryAttributeEntities = Enumerable.Empty<RepositoryAttribute>();
                    }

                    // The outer lock is held through the whole walk, and each level also takes its
                    // own repository's lock.
                    lock (branchRoot.SyncObject)
                    {
                        var subPathElements = PathUtil.GetNamesInPath(subpath);

                        RepositoryProxy repoProxy = new RepositoryProxy(mFileSystem, branchRoot);

                        List<RepositoryProxy> branch = new List<RepositoryProxy> { repoProxy };

                        bool branchPathExists = true;
                        // The list grows as the loop runs. Each pass may add the next child, and
                        // that child is processed on the following pass.
                        for (int i = 0; i < branch.Count; i++)
                        {
                            RepositoryProxy current = branch[i];
                            lock (current.Repository.SyncObject)
                            {
                                LoadChildRepositoriesAction loadChildrenAction = new LoadChildRepositoriesAction(mFileSystem, mRepositoryFactory, mCataloguedItemsContainer, current, repositoryAttributeEntities);
                                loadChildrenAction.Execute();

                                // When i equals the number of names, the deepest requested level
                                // has just been loaded and there is no further name to follow.
                                if (i == subPathElements.Length)
                                    break;

                                string nextName = subPathElements[i];
                                DirectoryPath nextChildPath = current.DirectoryPath.GetChildDirectoryPath(nextName);

                                // The next step is looked up among the children that Execute has
                                // just loaded, by the exact child path built from the name.
                                RepositoryProxy child = current.AllChildren.FirstOrDefault(c => c.DirectoryPath == nextChildPath);

                                // If a folder along the path is missing, the walk stops and the
                                // branch update below is skipped. The levels already loaded stay
                                // loaded.
                                if (child == null)
                                {
                                    branchPathExists = false;
                                    break;
                                }
                                branch.Add(child);
                            }
                        }

                        if (branchPathExists)
                            repoProxy.UpdateRepositoryBranch();

                        // The commit runs whether or not the whole path was found.
                        tx.Commit();
                    }
                }
            }
            finally
            {
                mRepoChildrenLoadSemaphor.Release();
            }
        }

        /// <summary>
        /// The order is fixed: permission check, overridable validation, path processing, and then
        /// the add action on the processed path.
        /// </summary>
        public async Task<AddRootRepositoryResult> AddRootRepositoryAsync(DirectoryPath path)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.AddRootRepository);

            await ValidateRootRepositoryPathAsync(path, false).ConfigureAwait(false);
            DirectoryPath validatedPath = ProcessRepositoryPath(path, false);

            AddRootRepositoryAction addRootAction = new AddRootRepositoryAction(
                mFileSystem,
                mRepositoriesTree,
                mRepositoryFactory,
                mTransactionManager,
                mWorkspaceServiceProvider,
                AddRootRepositoryActionParams.ForRepository(validatedPath));

            return await addRootAction.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Differs from AddRootRepositoryAsync in that it processes the path with cloud rules,
        /// skips ValidateRootRepositoryPathAsync, and uses the cloud-repository parameters.
        /// </summary>
        public async Task<AddRootRepositoryResult> AddCloudRepositoryAsync(DirectoryPath path)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.AddRootRepository);

            DirectoryPath validatedPath = ProcessRepositoryPath(path, true);

            AddRootRepositoryAction addRootAction = new AddRootRepositoryAction(
                mFileSystem,
                mRepositoriesTree,
                mRepositoryFactory,
                mTransactionManager,
                mWorkspaceServiceProvider,
                AddRootRepositoryActionParams.ForCloudRepository(validatedPath));

            return await addRootAction.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<ChangeStatusToCloudRepositoryResult> ChangeStatusToCloudRepositoryAsync(IRepository repository)
        {
            // Uses the same permission as adding a root repository.
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.AddRootRepository);

            ChangeStatusToCloudRepositoryAction action = new ChangeStatusToCloudRepositoryAction(mTransactionManager, mWorkspaceServiceProvider, new ChangeStatusToCloudRepositoryActionParams((Repository)repository));
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The cast to Repository happens while the parameters are built, so a foreign
        /// implementation fails before the action runs.
        /// </summary>
        public async Task RemoveRepositoryAsync(IRepository repo)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.RemoveRepository);

            RemoveRepositoryAction removeAction = new RemoveRepositoryAction(
                mRepositoriesTree,
                mTransactionManager,
                mWorkspaceServiceProvider,
                new RemoveRepositoryActionParams((Repository)repo));
            await removeAction.ExecuteAsync().ConfigureAwait(false);
        }

        public async Task<IRepository> AddNewRepositoryInFSAsync(DirectoryPath path)
        {
            // Creating, deleting, renaming, moving and copying folders are all gated by the
            // RenameRepositoryInFS permission.
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);

            // The lock holds off the disk-event handlers until the new folder and its repository
            // have been created.
            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                CreateNewRepositoryInFSAction createRepositoryInFSAction = new CreateNewRepositoryInFSAction(mFileSystem,
                                                                                                             mRepositoryFactory,
                                                                                                             mTransactionManager,
                                                                                                             new CreateNewRepositoryInFSActionParams(path));

                return await createRepositoryInFSAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public async Task DeleteRepositoryFromFSAsync(IRepository repo, bool moveToRecycleBin)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);

            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                DeleteRepositoryFromFSAction deleteRepoFromFSAction = new DeleteRepositoryFromFSAction(mFileSystem,
                                                                                                       mRepositoriesTree,
                                                                                                       mTransactionManager,
                                                                                                       mWorkspaceServiceProvider,
                                                                                                       new DeleteRepostioryFromFSActionParams((Repository)repo, moveToRecycleBin));

                await deleteRepoFromFSAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Renames the folder and records the rename so the disk event it causes is skipped. Both
        /// happen under the file-system lock.
        /// </summary>
        public async Task<RenameRepositoryInFSResult> RenameRepositoryInFSAsync(IRepository repo, DirectoryName newName)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);

            // The event handler needs this same lock, so it cannot look at mRenameOperations
            // before the entry below has been added.
            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The old path is saved before the action runs. The new path is read from repo
                // afterwards.
                DirectoryPath beforeRenamePath = repo.DirectoryPath;
                RenameRepositoryInFSAction renameRepoInFSAction = new RenameRepositoryInFSAction(mFileSystem,
                                                                                                 mRepositoriesTree,
                                                                                                 mTransactionManager,
                                                                                                 mWorkspaceServiceProvider,
                                                                                                 new RenameRepositoryInFSActionParams((Repository)repo, newName));

                var result = await renameRepoInFSAction.ExecuteAsync().ConfigureAwait(false);

                // The entry is added only when the action returns normally. A rename that throws
                // leaves no entry, and any disk event it caused is handled as an outside rename.
                await mRenameOperations.AddAsync(new RenameOperationInfo(beforeRenamePath, repo.DirectoryPath), RenameOperationsStoreTime).ConfigureAwait(false);
                return result;
            }
        }

        public async Task<MoveRepositoryInFsResult> MoveRepositoryInFSAsync(IRepository repo, DirectoryPath newParentPath)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);

            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The parent path is processed with the rules for the repository's own kind, cloud
                // or not, and the result is what the move action receives.
                var newPath = ProcessRepositoryPath(newParentPath, repo.IsCloudFolder);
                MoveRepositoryInFSAction moveRepoInFSAction = new MoveRepositoryInFSAction(mFileSystem,
                                                                                           mRepositoriesTree,
                                                                                           mTransactionManager,
                                                                                           mWorkspaceServiceProvider,
                                                                                           new MoveRepositoryInFSActionParams((Repository)repo, newPath));

                var result = await moveRepoInFSAction.ExecuteAsync().ConfigureAwait(false);

                // Starts a resync of the moved repository without waiting for it. The result goes
                // back to the caller first, and sync failures end up only in the log.
                SyncRepositoryWithFSAsync((Repository)repo, RepositorySyncOptions.UpdateTree).ContinueOnDefaultContext()
                    .OnError((ex) => sybelio.Diagnostics.Log.Error(ex, "Error while updating repository"));
                return result;
            }
        }

        public async Task<CopyRepositoryInFsResult> CopyRepositoryInFSAsync(IRepository repo, DirectoryPath newParentPath, CopyRepositoryOptions options)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);

            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                // The copy gets the source path, not the repository object, together with the tag
                // and item factories. Unlike move, no resync is started afterwards.
                var action = new CopyRepositoryInFSAction(
                    mFileSystem,
                    mTagFactory,
                    mItemsFactory,
                    mRepositoriesTree,
                    mTransactionManager,
                    mWorkspaceServiceProvider,
                    new CopyRepositoryInFSActionParams(repo.DirectoryPath, newParentPath, options));

                return await action.ExecuteAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Runs SynchRepositoryWithFSCore inside a committed concurrent transaction while holding
        /// one of the eight child-loading slots.
        /// </summary>
        public async Task SyncRepositoryWithFSAsync(IRepository repository, RepositorySyncOptions options)
        {
            Action<ITransaction> syncRepoAction = (ITransaction tx) => SynchRepositoryWithFSCore(repository, options);

            using (await mRepoChildrenLoadSemaphor.AcquireSlotAsync().ConfigureAwait(false))
            {
                try
                {
                    await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, syncRepoAction).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Failures are logged here and not rethrown, so the returned task completes
                    // normally even when the sync failed.
                    sybelio.Diagnostics.Log.Error(ex, "Error while updating repository {0}", repository.DirectoryPath);
                }
            }
        }

        /// <summary>
        /// Relocation does not take mFileSystemOperationsLock, unlike move and rename.
        /// </summary>
        public async Task<RelocateRepositoryResult> RelocateRepositoryAsync(IRepository repo, DirectoryPath newPath)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.RelocateRepository);

            var path = ProcessRepositoryPath(newPath, repo.IsCloudFolder);
            
            RelocateRepositoryAction relocateAction = new RelocateRepositoryAction(mFileSystem,
                                                                         mRepositoriesTree,
                                                                         mTransactionManager,
                                                                         mWorkspaceServiceProvider,
                                                                         new RelocateRepositoryActionParams((Repository)repo, path));

            var result = await relocateAction.ExecuteAsync().ConfigureAwait(false);

            // Like MoveRepositoryInFSAsync, this starts a resync of the relocated repository
            // without awaiting it.
            SyncRepositoryWithFSAsync((Repository)repo, RepositorySyncOptions.UpdateTree).CaptureContext()
                .OnError((ex) => sybelio.Diagnostics.Log.Error(ex, "Error while updating repository"));
            return result;
        }

        public async Task<MergeRepositoriesResult> MergeRepositoriesAsync(IRepository repo, DirectoryPath targetPath)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.MergeRepositories);

            // Picks cloud rules when the repository belongs anywhere in the cloud folder tree.
            // Move and relocate use the narrower IsCloudFolder.
            var path = ProcessRepositoryPath(targetPath, repo.IsPartOfCloudFolderTree());

            MergeRepositoriesAction mergeAction = new MergeRepositoriesAction(mFileSystem,
                                                                                mItemsFactory,
                                                                                mRepositoriesTree,
                                                                                mRepositoryFactory,
                                                                                mTransactionManager,
                                                                                mWorkspaceServiceProvider,
                                                                                new MergeRepositoriesActionParams((Repository)repo, path));

            var result = await mergeAction.ExecuteAsync().ConfigureAwait(false);

            // MergeTarget is read only after ExecuteAsync, and it is the target, not the source
            // repo, that gets resynced.
            var mergeTarget = mergeAction.MergeTarget;

            SyncRepositoryWithFSAsync(mergeTarget, RepositorySyncOptions.UpdateTree).ContinueOnDefaultContext()
                      .OnError((ex) => sybelio.Diagnostics.Log.Error(ex, "Error while updating repository {0}", mergeTarget));
            return result;
        }

        public Task StarRepositoryAsync(IRepository repository)
        {
            // Starring stores the text of true as the attribute value and passes a callback that
            // calls Star on the repository object.
            return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repository, RepositoryAttributeKeys.Starred, true.ToString(), RepositoryAttributeUpdateOptions.None, (tx, r) => r.Star(tx));
        }

        public Task UnstarRepositoryAsync(IRepository repo)
        {
            // Unstarring deletes the attribute rather than storing false. Hide and unhide follow
            // the same pattern.
            return mRepositoryAttributesHelper.DeleteAttributeAsync(repo, RepositoryAttributeKeys.Starred, (tx, r) => r.Unstar(tx));
        }

        public Task HideRepositoryAsync(IRepository repository)
        {
            return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repository, RepositoryAttributeKeys.Hidden, true.ToString(), RepositoryAttributeUpdateOptions.None, (tx, r) => r.Hide(tx));
        }

        public Task UnhideRepositoryAsync(IRepository repository)
        {
            return mRepositoryAttributesHelper.DeleteAttributeAsync(repository, RepositoryAttributeKeys.Hidden, (tx, r) => r.Unhide(tx));
        }

        public async Task UpdateRepositoryColorAsync(IRepository repo, RepositoryColor color, bool clearColorsFromChildren)
        {
            mPermissionsManager.VerifyPermissions(RepositoryPermissions.UpdateRepositoryColor);

            // The second argument is true when the change reaches into children, either by
            // applying the color to subfolders or by clearing their colors.
            using (await mConcurrencyManager.AcquireLockForRepositoryAsync(repo, color.ApplyOnSubfolders || clearColorsFromChildren).ConfigureAwait(false))
            {
                UpdateRepositoryColorAction updateRepositoryColorAction = new UpdateRepositoryColorAction(
                    mTransactionManager,
                    mWorkspaceServiceProvider,
                    mRepositoryAttributesHelper,
                    new UpdateRepositoryColorActionParams((Repository)repo, color, clearColorsFromChildren));

                await updateRepositoryColorAction.ExecuteAsync().ConfigureAwait(false);
            }
        }

        public Task EnableShowFilesInSubfoldersAsync(IRepository repository, bool applyOnChildren)
        {
            // The applyOnChildren choice is stored inside the serialized attribute value. There is
            // no separate attribute for it.
            ShowFilesInSubfoldersData data = applyOnChildren ? ShowFilesInSubfoldersData.EnabledWithApplyOnChildren : ShowFilesInSubfoldersData.Enabled;
            string attributeValue = ShowFilesInSubfoldersAttributeDescriptor.SerializeToAttributeValue(data);

            return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repository, RepositoryAttributeKeys.ShowFilesInSubfolders, attributeValue, RepositoryAttributeUpdateOptions.None, (tx, r) => r.SetShowFilesInSubfolders(tx, data));
        }

        public Task DisableShowFilesInSubfoldersAsync(IRepository repository)
        {
            // Disabling deletes the attribute, while the callback sets the Disabled value on the
            // repository object.
            return mRepositoryAttributesHelper.DeleteAttributeAsync(repository, RepositoryAttributeKeys.ShowFilesInSubfolders, (tx, r) => r.SetShowFilesInSubfolders(tx, ShowFilesInSubfoldersData.Disabled));
        }

        public Task<bool> HasChildrenWithAttributeAsync(IRepository repo, int attribute, bool directChildrenOnly)
        {
            return mWorkspaceServiceProvider.StartWorkspaceQueryAsync(queryContext =>
            {
                IReadOnlyRepositoryAttributesDataProvider repositoryAttributesDataProvider = queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>();

                // Direct children are found by exact parent path equality. Otherwise any attribute
                // whose parent path begins with this repository's path counts, which covers all
                // descendants.
                if (directChildrenOnly)
                    return repositoryAttributesDataProvider.Exists(a => a.Attribute == attribute && a.ParentFullPathEnc == repo.DirectoryPath.FullPathEnc);

                return repositoryAttributesDataProvider.Exists(a => a.Attribute == attribute && a.ParentFullPathEnc.StartsWith(repo.DirectoryPath.FullPathEnc));
            });
        }

        public Task AddOrUpdateAttributeAsync(IRepository repo, int attributeKey, string value, RepositoryAttributeUpdateOptions options = RepositoryAttributeUpdateOptions.None)
        {
            // Passes no callback, so only the stored attribute changes. The star, hide and
            // show-files methods pass one that also updates the repository object.
            return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repo, attributeKey, value, options, null);
        }

        public Task DeleteAttributeAsync(IRepository repo, int attributeKey)
        {
            return mRepositoryAttributesHelper.DeleteAttributeAsync(repo, attributeKey, null);
        }

        #endregion

        #region IRepositoryFileSystemStateSynchronizer implementation

        /// <summary>
        /// Runs the core sync directly, without the semaphore slot or the transaction that
        /// SyncRepositoryWithFSAsync adds.
        /// </summary>
        void IRepositoryFileSystemStateSynchronizer.SynchRepositoryWithFS(IRepository repository, RepositorySyncOptions options)
        {
            SynchRepositoryWithFSCore(repository, options);
        }

        /// <summary>
        /// Brings one repository and its child list in line with the disk. Present children are
        /// marked, unmarked children are flagged missing, and loaded children are synced again when
        /// UpdateTree is set.
        /// </summary>
        private void SynchRepositoryWithFSCore(IRepository repository, RepositorySyncOptions options)
        {
            RepositoryProxy repoProxy = new RepositoryProxy(mFileSystem, repository);
            // The lock is the repository's SyncObject, so this cannot overlap with a child load of
            // the same repository.
            lock (repoProxy.Repository.SyncObject)
            {
                repoProxy.PerformFSPropertiesChecks();

                // If the folder itself is missing, every cached item directly in it is flagged
                // missing, and the child scan below is skipped.
                if (repoProxy.IsMissingInFS == true)
                {
                    repoProxy.UpdateRepository();

                    var missingItems = mItemsCache.Items.Where(i => i.FilePath.DirectoryPath == repository.DirectoryPath);

                    foreach (var item in missingItems)
                    {
                        item.IsFileMissingInFS = true;
                    }

                    return;
                }

                // For a folder that exists, each cached item in it is checked on its own, so an
                // item can be flagged missing or present again.
                var notMissingItems = mItemsCache.Items.Where(i => i.DirectoryPath == repoProxy.DirectoryPath);

                foreach (var item in notMissingItems)
                {
                    item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
                }

                // Lists only the top-level subfolders. Each one is matched to an existing child
                // proxy or becomes a new child.
                mFileSystem.SafelyEnumerateSubdirectories(repoProxy.DirectoryPath.FullPath, System.IO.SearchOption.TopDirectoryOnly, (folderFullPath) =>
                {
                    RepositoryProxy repoProxyChild = repoProxy.AllChildren.FirstOrDefault((c) => c.DirectoryPath.Equals(folderFullPath));
                    if (repoProxyChild != null)
                    {
                        repoProxyChild.IsMarked = true;
                        repoProxyChild.IsMissingInFS = false;
                    }
                    else
                    {
                        System.IO.DirectoryInfo folderInfo = new System.IO.DirectoryInfo(folderFullPath);
                        // Folders with the System attribute are not added as new children. If such
                        // a folder already exists as a child, it is still marked above.
                        if (!folderInfo.Attributes.HasFlag(System.IO.FileAttributes.System))
                        {
                            // New children come from the factory, so a repository the factory
                            // already holds for that path is reused, not duplicated.
                            Repository newRepo = mRepositoryFactory.GetOrCreateRepository(StringUtil.ToDirectoryPath(folderFullPath), RepositoryLoadOptions.None);
                            repoProxyChild = repoProxy.AddChild(newRepo);
                            repoProxyChild.IsMarked = true;
                        }
                    }
                });

                var repositoriesToLoadChildren = new List<Repository>();
                
                // Any child not marked during the scan has no folder on disk and is flagged
                // missing. Marked children are kept for recursion only when UpdateTree is set and
                // their children were loaded before.
                foreach (var repo in repoProxy.AllChildren)
                {
                    if (!repo.IsMarked)
                    {
                        repo.IsMissingInFS = true;
                    }
                    else if (options.HasFlag(RepositorySyncOptions.UpdateTree) && repo.Repository.ExternalProperties.Contains("AreChildrenLoadedExternalProperty"))
                    {
                        repositoriesToLoadChildren.Add(repo.Repository);
                    }
                }

                // The branch is updated after the mark and missing pass, and before the recursion
                // into children.
                repoProxy.UpdateRepositoryBranch();

                // The recursion runs while this repository's lock is still held, and each child
                // takes its own lock in turn, so the whole loaded subtree is synced before the
                // outer call returns.
                foreach (var repo in repositoriesToLoadChildren)
                {
                    SynchRepositoryWithFSCore(repo, options);
                }
            }
        }

        #endregion

        #region Handling file system domain events

        /// <summary>
        /// Virtual so subclasses can change how a folder path change is handled. The base version
        /// passes this manager itself to the action.
        /// </summary>
        protected virtual async Task HandleRepositoryFullPathChangedInFSAsync(Repository repository, DirectoryPath newPath)
        {
            HandleRepositoryFullPathChangedInFSAction handleRepositoryInFSAction = new HandleRepositoryFullPathChangedInFSAction(
                mFileSystem,
                mRepositoriesTree,
                mTransactionManager,
                mWorkspaceServiceProvider,
                this,
                new HandleRepositoryFullPathChangedInFSActionParams(repository, newPath));

            await handleRepositoryInFSAction.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// The new path list replaces the old one under the lock, so a reader holding an earlier
        /// list still sees a consistent snapshot.
        /// </summary>
        async private void OnRepositoryIsHiddenChangedDomainEventHandler(RepositoryIsHiddenChanged evnt)
        {
            try
            {
                using (await mGetHiddenRepositoriesLock.AcquireLockAsync().ConfigureAwait(false))
                {
                    if (evnt.Repository.IsHidden)
                        mHiddenRepotoryPaths = mHiddenRepotoryPaths.Add(evnt.Repository.DirectoryPath);
                    else
                        mHiddenRepotoryPaths = mHiddenRepotoryPaths.Remove(evnt.Repository.DirectoryPath);
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while handling OnRepositoryIsHiddenChangedDomainEvent");
            }
        }

        /// <summary>
        /// The lock keeps this handler from running in the middle of one of the manager's own disk
        /// operations.
        /// </summary>
        async private void OnRepositoryCreatedInFSDomainEventHandler(RepositoryCreatedInFS evnt)
        {
            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    var repositoryPath = evnt.RepositoryPath;
                    // A repository already in the tree is reused. The factory is used only when
                    // the folder has a parent.
                    Repository repository = (mRepositoriesTree.TrGetRepository(repositoryPath) as Repository);
                    DirectoryPath parentDirectoryPath = repositoryPath.Parent;
                    // When the parent path exists, the repository is created if needed and
                    // attached to the parent, but only if the parent is in the tree. A created
                    // repository with no parent in the tree is still synced below.
                    if (parentDirectoryPath != null)
                    {
                        var parent = mRepositoriesTree.TrGetRepository(parentDirectoryPath) as Repository;
                        if (repository == null)
                        {
                            repository = mRepositoryFactory.GetOrCreateRepository(repositoryPath, RepositoryLoadOptions.None);
                        }

                        parent?.AddChild(repository);
                    }

                    // The resync is not awaited, so the lock is released before it finishes. A
                    // path with no parent and no repository in the tree is ignored.
                    if (repository != null)
                    {
                        SyncRepositoryWithFSAsync(repository, RepositorySyncOptions.UpdateTree).ContinueOnDefaultContext()
                            .OnError((ex) => sybelio.Diagnostics.Log.Error(ex, "Error while updating repository {0}", repository));
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while handling OnRepositoryCreatedInFSDomainEvent");
                }
            }
        }

        async private void OnRepositoryDeletedInFSDomainEventHandler(RepositoryDeletedInFS evnt)
        {
            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    // Only repositories already in the tree are updated. A deletion event for an
                    // unknown path does nothing.
                    Repository repository = (mRepositoriesTree.TrGetRepository(evnt.RepositoryPath) as Repository);
                    if (repository != null)
                    {
                        // The disk is checked again instead of the flag being set to true, so a
                        // folder that exists again by the time the handler runs stays marked
                        // present.
                        repository.IsMissingInFS = !mFileSystem.DirectoryExists(repository.DirectoryPath);
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while handling repository deleted in fs");
                }
            }
        }

        async private void OnRepositoryRenamedInFSDomainEventHandler(RepositoryRenamedInFS evnt)
        {
            using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
            {
                try
                {
                    // A rename this manager made itself matches on the old path and the new name.
                    // Its entry is consumed so that a later rename with the same paths is
                    // processed normally.
                    RenameOperationInfo renameOperation = mRenameOperations.Items.FirstOrDefault(e => e.RepositoryPath == evnt.RepositoryPath && e.NewRepositoryPath.HasName(evnt.NewName));
                    if (renameOperation != null)
                    {
                        await mRenameOperations.RemoveAsync(renameOperation).ConfigureAwait(false);
                        return;
                    }

                    // Goes through the factory, so an event for a path not yet known still
                    // produces a repository object to rename.
                    Repository repository = mRepositoryFactory.GetOrCreateRepository(evnt.RepositoryPath, RepositoryLoadOptions.None);
                    if (repository != null)
                    {
                        // For a root path the new path is built from the new name alone. Otherwise
                        // the last name of the current path is replaced.
                        DirectoryPath newRepositoryPath = repository.DirectoryPath.IsRoot ? StringUtil.ToDirectoryPath(evnt.NewName) : repository.DirectoryPath.ChangeName(evnt.NewName);

                        // Not awaited, so the file-system lock is released before the path change
                        // finishes. OnRepositoryFullPathChangedInFSDomainEventHandler awaits the
                        // same work inside the lock.
                        HandleRepositoryFullPathChangedInFSAsync(repository, newRepositoryPath).ContinueOnDefaultContext()
                            .OnError((ex) => sybelio.Diagnostics.Log.Error(ex, "Error while renaming repository"));
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while handling repository renamed in fs");
                }
            }
        }

        async private void OnRepositoryFullPathChangedInFSDomainEventHandler(RepositoryFullPathChangedInFS evnt)
        {
            try
            {
                // The try block wraps the lock here, unlike the created, deleted and renamed
                // handlers, so a failure while acquiring the lock is logged too.
                using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
                {
                    Repository repository = mRepositoryFactory.GetOrCreateRepository(evnt.RepositoryPath, RepositoryLoadOptions.None);
                    if (repository != null)
                    {
                        // Awaited while the lock is held, so a later event or disk operation waits
                        // until this path change is complete.
                        await HandleRepositoryFullPathChangedInFSAsync(repository, evnt.NewRepositoryPath).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                sybelio.Diagnostics.Log.Error(ex, "Error while changing repository path");
            }
        }

        /// <summary>
        /// Runs synchronously without the file-system lock and only updates the modified time of
        /// repositories already in the tree.
        /// </summary>
        private void OnRepositoryLastWriteTimeChangedInFSDomainEventHandler(RepositoryLastWriteTimeChangedInFS evnt)
        {
            Repository repository = mRepositoriesTree.TrGetRepository(evnt.RepositoryPath) as Repository;

            if (repository != null)
            {
                try
                {
                    var directoryInfo = mFileSystem.GetDirectoryInfo(repository.DirectoryPath.FullPath);
                    // LastWriteTime is read from the directory info, and any exception leaves
                    // DateModified unchanged.
                    repository.DateModified = directoryInfo.LastWriteTime;
                }
                catch (Exception)
                {
                    //Do nothing, can happen if the directory was deleted
                }
            }
        }
        #endregion

        #region Handling catalogued items domain events

        private void OnCataloguedItemsLoadedDomainEventHandler(CataloguedItemsLoaded evnt)
        {
            // Completes the task that LoadRootRepositoriesAsync waits on. With replay, an event
            // published before construction also reaches this handler.
            mLoadCataloguedItemsTCS.SetResult(true);
        }

        private void OnCataloguedItemsLoadingFailedDomainEventHandler(CataloguedItemsLoadingFailed evnt)
        {
            // A failed load completes the task with the same true value as success, so root
            // loading goes on without the catalogue data.
            mLoadCataloguedItemsTCS.SetResult(true);
        }

        #endregion
    }
}
