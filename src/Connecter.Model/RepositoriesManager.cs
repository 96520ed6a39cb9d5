/*
 * Acts as the shared entry point for repository operations. It runs read-only lookups through
 * workspace queries. For changes, it checks a permission, builds a one-use action object and
 * executes it. Changes to the file system, and the handlers for file-system events, all run under
 * one async lock. Loading children and syncing with the file system share a semaphore limited to
 * eight slots. Renames started here are recorded for twenty seconds so the rename event they cause
 * is ignored. The list of hidden paths is loaded once and then updated from domain events.
 */
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Connecter.Model {

	/// <summary>
	/// A shared creation policy gives one instance per MEF container, so every importer uses the
	/// same locks, caches and event subscriptions declared below.
	/// </summary>
	[Export(typeof(IRepositoriesManager))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class RepositoriesManager : IRepositoriesManager, IRepositoryFileSystemStateSynchronizer {

		/// <summary>
		/// Sets the size of mRepoChildrenLoadSemaphor. Both LoadChildRepositoriesAsync overloads
		/// and SyncRepositoryWithFSAsync draw on it, so together at most eight of these calls run
		/// at once.
		/// </summary>
		private const int MaxConcurrentLoadChildRepositoriesActionsCount = 8;
		/// <summary>
		/// Sets how long each entry in mRenameOperations lives. Within this time,
		/// OnDirectoryRenamedInFSDomainEventHandler can match the file-system event for a rename
		/// made here and drop it.
		/// </summary>
		private static TimeSpan RenameOperationsStoreTime = TimeSpan.FromSeconds(20);

		/// <summary>
		/// Reads the settings value on every access; nothing is cached on the instance.
		/// </summary>
		public Color DefaultRepositoryColor => RepositoriesSettings.DefaultRepositoryColor;

		private readonly IItemsCache mItemsCache;
		private readonly IFileSystem mFileSystem;
		private readonly ITagFactory mTagFactory;
		private readonly IItemsFactory mItemsFactory;
		private readonly ISettingsManager mSettingsManager;
		private readonly ICurrentStateService mStateService;
		private readonly IRepositoriesTree mRepositoriesTree;
		private readonly IRepositoryFactory mRepositoryFactory;
		private readonly ITransactionManager mTransactionManager;
		private readonly IPermissionsManager mPermissionsManager;
		private readonly IConcurrencyManager mConcurrencyManager;
		private readonly IRepositoriesPolicies mRepositoriesPolicies;
		private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly RepositoryAttributesHelper mRepositoryAttributesHelper;

		/// <summary>
		/// Holds old/new path pairs added by RenameRepositoryInFSAsync. Each entry is removed
		/// either when it matches one rename event or when its store time runs out.
		/// </summary>
		private readonly TemporaryCollection<RenameOperationInfo> mRenameOperations;
		private readonly SemaphoreSlim mRepoChildrenLoadSemaphor;
		/// <summary>
		/// Guards mHiddenRepotoryPaths, both while GetHiddenRepositoryPathsAsync loads it and while
		/// the RepositoryIsHiddenChanged handler edits it.
		/// </summary>
		private readonly AsyncLock mGetHiddenRepositoriesLock = new AsyncLock();
		/// <summary>
		/// Taken by every file-system-changing call and by the handlers for created, deleted,
		/// renamed and full-path-changed events. As a result, an event is not handled while an
		/// action that may have caused it is still running.
		/// </summary>
		private readonly AsyncLock mFileSystemOperationsLock = new AsyncLock();
		/// <summary>
		/// Holds recently used search actions so that SearchRepositoriesAsync can reuse one for a
		/// repeated search string.
		/// </summary>
		private readonly FixedSizeQueue<object> mSupplyActionsCache;
		/// <summary>
		/// Stays null until the first GetHiddenRepositoryPathsAsync call. Because the list is
		/// immutable, a list already returned to a caller does not change when the event handler
		/// replaces the field.
		/// </summary>
		private ImmutableList<DirectoryPath> mHiddenRepotoryPaths;

		/// <summary>
		/// Event handlers are registered after all fields are set, because an event may be
		/// dispatched as soon as a handler is registered, and every handler uses these fields.
		/// </summary>
		[ImportingConstructor]
		public RepositoriesManager(
			IItemsCache itemsCache,
			IFileSystem fileSystem,
			ITagFactory tagFactory,
			IItemsFactory itemsFactory,
			ISettingsManager settingsManager,
			ICurrentStateService stateService,
			IRepositoriesTree repositoriesTree,
			IWorkspaceServiceProvider workspaceServiceProvider,
			ITransactionManager transactionManager,
			ICataloguedItemsContainer cataloguedItemsContainer,
			IPermissionsManager permissionsManager,
			IRepositoryFactory repositoryFactory,
			IConcurrencyManager concurrencyManager,
			IRepositoriesPolicies repositoriesPolicies
		) {
			this.mItemsCache = itemsCache;
			this.mFileSystem = fileSystem;
			this.mTagFactory = tagFactory;
			this.mItemsFactory = itemsFactory;
			this.mStateService = stateService;
			this.mSettingsManager = settingsManager;
			this.mRepositoriesTree = repositoriesTree;
			this.mWorkspaceServiceProvider = workspaceServiceProvider;
			this.mTransactionManager = transactionManager;
			this.mCataloguedItemsContainer = cataloguedItemsContainer;
			this.mPermissionsManager = permissionsManager;
			this.mRepositoryFactory = repositoryFactory;
			this.mConcurrencyManager = concurrencyManager;
			this.mRepositoriesPolicies = repositoriesPolicies;
			mRenameOperations = new TemporaryCollection<RenameOperationInfo>();
			// The capacity is read from settings once, here, so changing the setting later does
			// not resize the cache.
			mSupplyActionsCache = new FixedSizeQueue<Object>(settingsManager.MaxNavigationActionsCount, true);
			// The helper gets the same file system, transaction manager, concurrency manager and
			// workspace provider as this class. Its attribute writes therefore take part in the
			// same transactions and locks.
			mRepositoryAttributesHelper = new RepositoryAttributesHelper(mFileSystem, mTransactionManager, mConcurrencyManager, mWorkspaceServiceProvider);
			mRepoChildrenLoadSemaphor = new SemaphoreSlim(MaxConcurrentLoadChildRepositoriesActionsCount);
			MessageBus.RegisterEventHandler<RepositoryIsHiddenChanged>(OnRepositoryIsHiddenChangedDomainEventHandler);
			MessageBus.RegisterEventHandler<DirectoryRenamedInFS>(OnDirectoryRenamedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<DirectoryCreatedInFS>(OnDirectoryCreatedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<DirectoryDeletedInFS>(OnDirectoryDeletedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<DirectoryFullPathChangedInFS>(OnDirectoryFullPathChangedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<DirectoryLastWriteTimeChangedInFS>(OnDirectoryLastWriteTimeChangedInFSDomainEventHandler);
		}

		#region data access methods

		/// <summary>
		/// Only asks DirectoryUtils whether the string names a directory; it does not look at
		/// repositories or the workspace.
		/// </summary>
		public bool IsPathSupported(String fullPath) {
			return DirectoryUtils.IsDirectory(fullPath);
		}

		/// <summary>
		/// Runs synchronously and blocks the caller until the query finishes. ContainsPathAsync
		/// runs the same check without blocking.
		/// </summary>
		public bool ContainsPath(DirectoryPath path) {
			return mWorkspaceServiceProvider.StartWorkspaceQuery((queryContext) => {
				return RepositoriesHelper.ContainsPath(queryContext, path);
			});
		}

		public Task<bool> ContainsPathAsync(DirectoryPath path) {
			return mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
				return RepositoriesHelper.ContainsPath(queryContext, path);
			});
		}

		/// <summary>
		/// Uses the first attribute with the CloudFolder key. When no such attribute exists, it
		/// returns DirectoryPath.Empty rather than null. HasCloudRepositoryAsync performs the same
		/// lookup but returns only whether a match was found.
		/// </summary>
		public Task<DirectoryPath> GetCloudRepositoryPathAsync() {
			return mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
				var cloudFolderAttribute = queryContext.RepositoryAttributesProvider().FirstOrDefault((a) => a.Attribute == RepositoryAttributeKeys.CloudFolder);
				if (cloudFolderAttribute != null) {
					return cloudFolderAttribute.GetDirectoryPath();
				}
				return DirectoryPath.Empty;
			});
		}

		/// <summary>
		/// Example: with a single root at C:\A and path C:\A\B, the exact-path check fails. The
		/// encoded path starts with the root's encoded path, so IsContained becomes true and the
		/// catalogued-items check runs. For the path C:\A itself, all three flags are set without
		/// that check.
		/// </summary>
		public async Task<PathInfo> GetPathInfoAsync(DirectoryPath path) {
			var pathInfo = new PathInfo(path);
			await mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
				var repositoriesProvider = queryContext.RootRepositoriesProvider();
				bool pathContainsRepository = repositoriesProvider.ExistsWithPath(path);
				if (pathContainsRepository) {
					pathInfo.ContainsCataloguedItems = true;
					pathInfo.IsContained = true;
					pathInfo.IsRootRepository = true;
				} else {
					pathInfo.IsContained = repositoriesProvider.Exists(r => path.FullPathEnc.StartsWith(r.FullPathEnc));
					if (pathInfo.IsContained) {
						pathInfo.ContainsCataloguedItems = RepositoriesHelper.HasCataloguedItemsForRepository(queryContext, path);
					}
				}


			}).ConfigureAwait(false);
			// Checked after the query and outside it, so a root repository whose folder was
			// deleted reports IsRootRepository true and ExistsInFS false.
			pathInfo.ExistsInFS = mFileSystem.DirectoryExists(path);
			return pathInfo;
		}

		public Task<bool> HasCloudRepositoryAsync() {
			return mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
				var cloudFolderAttribute = queryContext.RepositoryAttributesProvider().FirstOrDefault((a) => a.Attribute == RepositoryAttributeKeys.CloudFolder);
				return cloudFolderAttribute != null;
			});
		}

		/// <summary>
		/// Runs on the thread pool and asks the catalogued-items container directly, not through a
		/// workspace query.
		/// </summary>
		public Task<bool> HasCataloguedItemsInRepositoryAsync(DirectoryPath path) {
			return Task.Run(() => {
				return mCataloguedItemsContainer.HasItemsFromFolder(path);
			});
		}

		/// <summary>
		/// Compares by prefix on the encoded parent path, so a Color attribute on any descendant
		/// counts, not only on direct children.
		/// </summary>
		public Task<bool> HasChildrenWithAssignedColorAsync(IRepository repository) {
			return mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
				return queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>().Exists(a =>
				   a.Attribute == RepositoryAttributeKeys.Color &&
				   a.ParentFullPathEnc.StartsWith(repository.DirectoryPath.FullPathEnc));
			});
		}

		/// <summary>
		/// When directChildrenOnly is true, the parent path must equal this repository's encoded
		/// path exactly. Otherwise any descendant matches by prefix, as in
		/// HasChildrenWithAssignedColorAsync.
		/// </summary>
		public Task<bool> HasChildrenWithAttributeAsync(IRepository repository, Int32 attribute, bool directChildrenOnly) {
			return mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
				var provider = queryContext.RepositoryAttributesProvider();
				if (directChildrenOnly) {
					return provider.Exists(a =>
						a.Attribute == attribute &&
						a.ParentFullPathEnc == repository.DirectoryPath.FullPathEnc
					);

				}

				return provider.Exists(a =>
						a.Attribute == attribute &&
						a.ParentFullPathEnc.StartsWith(repository.DirectoryPath.FullPathEnc)
					);
			});
		}

		#endregion data access methods


		#region business actions

		/// <summary>
		/// Builds a Repository from the path alone, without the factory, the tree or a transaction.
		/// </summary>
		public IRepository CreateDummyRepository(DirectoryPath path) {
			return Repository.Create(path);
		}

		/// <summary>
		/// Creates a fresh loader on every call; nothing here stops two loads from overlapping.
		/// </summary>
		public Task LoadRootRepositoriesAsync() {
			var loader = new LoadRootRepositoriesAction(mFileSystem, mRepositoriesTree, mRepositoryFactory, mTransactionManager, mWorkspaceServiceProvider);
			return loader.ExecuteAsync();
		}

		/// <summary>
		/// Moves the factory call onto the thread pool and passes RepositoryLoadOptions.None.
		/// </summary>
		public Task<IRepository> GetRepositoryAsync(DirectoryPath path) {
			return Task.Run<IRepository>(() => {
				return mRepositoryFactory.GetOrCreateRepository(path, RepositoryLoadOptions.None);
			});
		}

		public Task<IEnumerable<IRepository>> GetStarredRepositoriesAsync(CancellationToken cancellation) {
			var action = new StarredRepositoriesSupplyAction(mRepositoryFactory, mWorkspaceServiceProvider, cancellation);
			return action.ExecuteAsync();
		}

		/// <summary>
		/// The cancellation token is passed only to the lock acquisition, not to the query. After
		/// the first successful load, later calls return the cached list without querying again.
		/// </summary>
		public async Task<IEnumerable<DirectoryPath>> GetHiddenRepositoryPathsAsync(CancellationToken cancellation = default(CancellationToken)) {
			using (var lockToken = await mGetHiddenRepositoriesLock.AcquireLockAsync(cancellation).ConfigureAwait(false)) {
				if (mHiddenRepotoryPaths == null) {
					var records = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
						return queryContext.GetDataProvider<IReadOnlyRepositoryAttributesDataProvider>().Find(a => a.Attribute == RepositoryAttributeKeys.Hidden);
					}).ConfigureAwait(false);

					mHiddenRepotoryPaths = records.Select(p => p.GetDirectoryPath()).ToImmutableList();
				}
				return mHiddenRepotoryPaths;
			}
		}

		/// <summary>
		/// string.Equals with two strings compares ordinally, so "Docs" and "docs" get separate
		/// actions. A reused action keeps the folder ignore list it was built with.
		/// </summary>
		public async Task<SupplyResults<IRepository>> SearchRepositoriesAsync(string searchString, Subscription<SupplyResults<IRepository>> subscription) {
			var action = mSupplyActionsCache.OfType<SearchRepositoriesSupplyAction>().FirstOrDefault(a => string.Equals(a.SearchString, searchString));
			if (action == null) {
				action = new SearchRepositoriesSupplyAction(mFileSystem, FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList), mStateService, mWorkspaceServiceProvider, mRepositoriesTree, mRepositoryFactory, searchString);
				mSupplyActionsCache.Enqueue(action);
			}
			return await action.ExecuteAsync(subscription).ConfigureAwait(false);
		}

		/// <summary>
		/// Steps in order: take a semaphore slot, open a concurrent transaction, read the
		/// attributes, then, under the repository's SyncObject, load children into a proxy and
		/// apply the proxy to the branch, then commit. If reading the attributes fails, the error
		/// is logged and loading continues with an empty attribute set.
		/// </summary>
		public async Task LoadChildRepositoriesAsync(IRepository repo) {
			await mRepoChildrenLoadSemaphor.WaitAsync().ConfigureAwait(false);
			try {
				using (var tx = await mTransactionManager.StartTransationAsync(TransationType.Concurrent).ConfigureAwait(false)) {
					IEnumerable<RepositoryAttribute> attributes = null;
					try {
						attributes = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
							return queryContext.RepositoryAttributesProvider().FindAttributes(repo.DirectoryPath, true);

						}).ConfigureAwait(false);
					} catch (Exception ex) {
						Log.Error(ex, "Error while trying to get repository attributes while loading childred");
						attributes = Enumerable.Empty<RepositoryAttribute>();
					}
					// The cast throws for any IRepository that is not a Repository.
					var repository = (Repository)repo;
					var proxy = new RepositoryProxy(mFileSystem, repo);
					// Loading and UpdateRepositoryBranch both happen inside this lock, so other
					// code that locks the same SyncObject sees the branch either before or after
					// the whole update.
					lock (repository.SyncObject) {
						var action = new LoadChildRepositoriesAction(mFileSystem, mRepositoryFactory, mCataloguedItemsContainer, proxy, attributes);
						action.Execute();
						proxy.UpdateRepositoryBranch();
					}
					tx.Commit();
				}

			} finally {
				// Released in finally so that an exception from the query, the action or the
				// commit still frees the slot.
				mRepoChildrenLoadSemaphor.Release();
			}
		}

		/// <summary>
		/// Walks down the subpath one name at a time, loading children at each level. Example: if
		/// GetNamesInPath returns a and b, then at i=0 the root's children are loaded and root\a is
		/// added to the list. At i=1, a's children are loaded and a\b is added. At i=2, b's
		/// children are loaded, and because i equals the length the loop stops.
		/// </summary>
		public async Task LoadChildRepositoriesAsync(IRepository repository, string subpath) {
			await mRepoChildrenLoadSemaphor.WaitAsync().ConfigureAwait(false);
			try {
				using (var tx = await mTransactionManager.StartTransationAsync(TransationType.Concurrent).ConfigureAwait(false)) {
					var branchRoot = (Repository)repository;
					IEnumerable<RepositoryAttribute> attributes = null;
					try {
						attributes = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync((queryContext) => {
							return queryContext.RepositoryAttributesProvider().FindAttributes(branchRoot.DirectoryPath, true);

						}).ConfigureAwait(false);
					} catch (Exception ex) {
						Log.Error(ex, "Error while trying to get repository attributes while loading childred");
						attributes = Enumerable.Empty<RepositoryAttribute>();
					}
					lock (branchRoot.SyncObject) {
						var pathNames = PathUtil.GetNamesInPath(subpath);
						var proxy = new RepositoryProxy(mFileSystem, branchRoot);
						var proxies = new List<RepositoryProxy>();
						proxies.Add(proxy);
						// Stays true only if every name in the subpath matched a loaded child.
						// Only then is the branch updated; a missing name stops the walk and the
						// update is skipped.
						var loadChildrenIncomplete = true;

						for (int i = 0; i < proxies.Count; i++) {
							var curr = proxies[i];
							// Locks are taken from the root down the tree, and each level's lock
							// is released before the next level is locked.
							lock (curr.Repository.SyncObject) {
								var action = new LoadChildRepositoriesAction(mFileSystem, mRepositoryFactory, mCataloguedItemsContainer, curr, attributes);
								action.Execute();

								if (i == pathNames.Length)
									break;

								var currentChildName = pathNames[i];
								var currentChildPath = curr.DirectoryPath.GetChildDirectoryPath(currentChildName);
								// The child found here is a RepositoryProxy, so the next loop
								// iteration loads its children through the same proxy tree that
								// UpdateRepositoryBranch later applies.
								var child = curr.AllChildren.FirstOrDefault(c => c.DirectoryPath == currentChildPath);
								if (child == null) {
									loadChildrenIncomplete = false;
									break;
								} else {
									proxies.Add(child);
								}
							}
						}
						if (loadChildrenIncomplete)
							proxy.UpdateRepositoryBranch();
						// Commits whether or not the walk completed, and does so while still
						// holding the root's lock.
						tx.Commit();
					}
				}
			} finally {
				mRepoChildrenLoadSemaphor.Release();
			}
		}

		/// <summary>
		/// The permission is verified before the action is built. AddCloudRepositoryAsync follows
		/// the same steps, with the same permission, but passes cloud parameters.
		/// </summary>
		public async Task<AddRootRepositoryResult> AddRootRepositoryAsync(DirectoryPath path) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.AddRootRepository);
			var addRepoAction = new AddRootRepositoryAction(mFileSystem, mRepositoriesTree, mRepositoryFactory, mTransactionManager, mWorkspaceServiceProvider, AddRootRepositoryActionParams.ForRepository(path));
			return await addRepoAction.ExecuteAsync().ConfigureAwait(false);
		}

		public async Task<AddRootRepositoryResult> AddCloudRepositoryAsync(DirectoryPath path) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.AddRootRepository);
			var addRepoAction = new AddRootRepositoryAction(mFileSystem, mRepositoriesTree, mRepositoryFactory, mTransactionManager, mWorkspaceServiceProvider, AddRootRepositoryActionParams.ForCloudRepository(path));
			return await addRepoAction.ExecuteAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Requires the AddRootRepository permission, the same one used for adding roots.
		/// </summary>
		public async Task<ChangeStatusToCloudRepositoryResult> ChangeStatusToCloudRepositoryAsync(IRepository repository) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.AddRootRepository);
			var updateCloudRepositoryAction = new ChangeStatusToCloudRepositoryAction(mTransactionManager, mWorkspaceServiceProvider, new ChangeStatusToCloudRepositoryActionParams((Repository)repository));
			return await updateCloudRepositoryAction.ExecuteAsync().ConfigureAwait(false);
		}

		public async Task RemoveRepositoryAsync(IRepository repository) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.RemoveRepository);
			var action = new RemoveRepositoryAction(mRepositoriesTree, mTransactionManager, mWorkspaceServiceProvider, new RemoveRepositoryActionParams((Repository)repository));
			await action.ExecuteAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Create, delete, rename, move and copy all require the RenameRepositoryInFS permission
		/// and run under mFileSystemOperationsLock.
		/// </summary>
		public async Task<IRepository> AddNewRepositoryInFSAsync(DirectoryPath path) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				var action = new CreateNewRepositoryInFSAction(mFileSystem, mRepositoryFactory, mTransactionManager, new CreateNewRepositoryInFSActionParams(path));
				return await action.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task DeleteRepositoryFromFSAsync(IRepository repository, bool moveToRecycleBin) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				var action = new DeleteRepositoryFromFSAction(mFileSystem, mRepositoriesTree, mTransactionManager, mWorkspaceServiceProvider, new DeleteRepostioryFromFSActionParams((Repository)repository, moveToRecycleBin));
				await action.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task<RenameRepositoryInFSResult> RenameRepositoryInFSAsync(IRepository repository, DirectoryName newName) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				// Captured before the action runs, since afterwards repository.DirectoryPath may
				// already hold the new path.
				var repositoryOldPath = repository.DirectoryPath;
				var action = new RenameRepositoryInFSAction(mFileSystem, mRepositoriesTree, mTransactionManager, mWorkspaceServiceProvider, new RenameRepositoryInFSActionParams((Repository)repository, newName));
				var result = await action.ExecuteAsync().ConfigureAwait(false);
				// The record is added while the file-system lock is still held. The rename event
				// handler takes the same lock, so it cannot check the records before this entry
				// exists.
				await mRenameOperations.AddAsync(new RenameOperationInfo(repositoryOldPath, repository.DirectoryPath), RenameOperationsStoreTime).ConfigureAwait(false);
				return result;
			}
		}

		public async Task<MoveRepositoryInFsResult> MoveRepositoryInFSAsync(IRepository repository, DirectoryPath newParentPath) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);
			MoveRepositoryInFsResult result = null;
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				var action = new MoveRepositoryInFSAction(mFileSystem, mRepositoriesTree, mTransactionManager, mWorkspaceServiceProvider, new MoveRepositoryInFSActionParams((Repository)repository, newParentPath));
				result = await action.ExecuteAsync().ConfigureAwait(false);
				// The resync is started but not awaited. The method returns once the move is done,
				// and errors from the resync are only logged.
				SyncRepositoryWithFSAsync((Repository)repository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly).ContinueOnDefaultContext().OnError((ex) => {
					Log.Error(ex, "Error while updating repository");
				});
			}
			return result;
		}

		/// <summary>
		/// Passes only the source path to the action, and starts no resync afterwards.
		/// </summary>
		public async Task<CopyRepositoryInFsResult> CopyRepositoryInFSAsync(IRepository repository, DirectoryPath newParentPath, CopyRepositoryOptions options) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.RenameRepositoryInFS);
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				var action = new CopyRepositoryInFSAction(mFileSystem, mTagFactory, mItemsFactory, mRepositoriesTree, mTransactionManager, mWorkspaceServiceProvider, new CopyRepositoryInFSActionParams(repository.DirectoryPath, newParentPath, options));
				return await action.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task SyncRepositoryWithFSAsync(IRepository repository, RepositorySyncOptions options) {
			// The slot is taken from the same semaphore as child loading, so syncs and child loads
			// together share the eight slots. Errors from the transaction are logged and not
			// rethrown, so awaiting callers do not see them.
			using (await mRepoChildrenLoadSemaphor.AcquireSlotAsync().ConfigureAwait(false)) {
				try {
					await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.None, (tx) => {
						SynchRepositoryWithFSCore(repository, options);
					}).ConfigureAwait(false);
				} catch (Exception ex) {
					Log.Error(ex, "Error while updating repository {0}", repository.DirectoryPath);
				}
			}
		}
		#endregion business actions

		/// <summary>
		/// Unlike SyncRepositoryWithFSAsync, this takes no semaphore slot and opens no transaction.
		/// This instance is passed as this synchronizer to
		/// HandleRepositoryFullPathChangedInFSAction.
		/// </summary>
		void IRepositoryFileSystemStateSynchronizer.SynchRepositoryWithFS(IRepository repository, RepositorySyncOptions options) {
			SynchRepositoryWithFSCore(repository, options);
		}

		private void SynchRepositoryWithFSCore(IRepository repository, RepositorySyncOptions options) {
			var action = new SynchRepositoryWithFSAction(mItemsCache, mFileSystem, mRepositoryFactory, new SynchRepositoryWithFSActionParams(repository, options));
			action.Execute();
		}

		public async Task<RelocateRepositoryResult> RelocateRepositoryAsync(IRepository repository, DirectoryPath newPath) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.RelocateRepository);
			var action = new RelocateRepositoryAction(mFileSystem, mRepositoriesTree, mTransactionManager, mWorkspaceServiceProvider, new RelocateRepositoryActionParams((Repository)repository, newPath));
			var result = await action.ExecuteAsync().ConfigureAwait(false);
			// As with move, the first-level resync after relocation runs unawaited, and any error
			// is only logged.
			SyncRepositoryWithFSAsync((Repository)repository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly).CaptureContext().OnError((ex) => {
				Log.Error(ex, "Error while updating repository");
			});
			return result;
		}

		public async Task<MergeRepositoriesResult> MergeRepositoriesAsync(IRepository repository, DirectoryPath targetPath) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.MergeRepositories);
			var action = new MergeRepositoriesAction(mFileSystem, mItemsFactory, mRepositoriesTree, mRepositoryFactory, mTransactionManager, mWorkspaceServiceProvider, new MergeRepositoriesActionParams((Repository)repository, targetPath));
			var result = await action.ExecuteAsync().ConfigureAwait(false);
			// MergeTarget is read from the action after it runs, and it is resynced only when the
			// merge succeeded.
			if (result.IsSuccessful) {
				var mergeTarget = action.MergeTarget;
				SyncRepositoryWithFSAsync(mergeTarget, RepositorySyncOptions.UpdateFirstLevelChildrenOnly).ContinueOnDefaultContext().OnError((ex) => {
					Log.Error(ex, "Error while updating repository {0}", mergeTarget);
				});
			}
			return result;
		}


		#region repository attributes

		public async Task UpdateRepositoryColorAsync(IRepository repository, RepositoryColor color, bool clearColorsFromChildren) {
			mPermissionsManager.VerifyPermissions(RepositoryPermissions.UpdateRepositoryColor);
			// Example: with ApplyOnSubfolders false and clearColorsFromChildren false, the value
			// is false, since only this repository's own color changes. If either is true,
			// descendants are affected and the lock is requested with concurrency.
			var useConcurrency = color.ApplyOnSubfolders || clearColorsFromChildren;
			using (var tx = await mConcurrencyManager.AcquireLockForRepositoryAsync(repository, useConcurrency).ConfigureAwait(false)) {
				var action = new UpdateRepositoryColorAction(mTransactionManager, mWorkspaceServiceProvider, mRepositoryAttributesHelper, new UpdateRepositoryColorActionParams((Repository)repository, color, clearColorsFromChildren));
				await action.ExecuteAsync().ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Stores the value "True" under the Starred key. The callback applies the same change to
		/// the in-memory repository, using the transaction the helper supplies.
		/// </summary>
		public Task StarRepositoryAsync(IRepository repository) {
			return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repository, RepositoryAttributeKeys.Starred, "True", RepositoryAttributeUpdateOptions.None, (tx, r) => {
				r.Star(tx);
			});
		}

		public Task UnstarRepositoryAsync(IRepository repository) {
			return mRepositoryAttributesHelper.DeleteAttributeAsync(repository, RepositoryAttributeKeys.Starred, (tx, r) => {
				r.Unstar(tx);
			});
		}

		/// <summary>
		/// Only the stored attribute and the in-memory flag change here. The cached list of hidden
		/// paths is changed only by OnRepositoryIsHiddenChangedDomainEventHandler.
		/// </summary>
		public Task HideRepositoryAsync(IRepository repository) {
			return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repository, RepositoryAttributeKeys.Hidden, "True", RepositoryAttributeUpdateOptions.None, (tx, r) => {
				r.Hide(tx);
			});
		}

		public Task UnhideRepositoryAsync(IRepository repository) {
			return mRepositoryAttributesHelper.DeleteAttributeAsync(repository, RepositoryAttributeKeys.Hidden, (tx, r) => {
				r.Unhide(tx);
			});
		}

		public Task EnableShowFilesInSubfoldersAsync(IRepository repository, bool applyOnChildren) {
			// The chosen value is serialized for storage, and the same value is passed to the
			// in-memory repository, so the two stay consistent.
			var value = applyOnChildren ? ShowFilesInSubfoldersData.EnabledWithApplyOnChildren : ShowFilesInSubfoldersData.Enabled;
			return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repository, RepositoryAttributeKeys.ShowFilesInSubfolders, ShowFilesInSubfoldersAttributeDescriptor.SerializeToAttributeValue(value), RepositoryAttributeUpdateOptions.None, (tx, r) => {
				r.SetShowFilesInSubfolders(tx, value);
			});
		}

		/// <summary>
		/// Disabling deletes the attribute rather than storing a Disabled value; only the in-memory
		/// repository is set to Disabled.
		/// </summary>
		public Task DisableShowFilesInSubfoldersAsync(IRepository repository) {
			return mRepositoryAttributesHelper.DeleteAttributeAsync(repository, RepositoryAttributeKeys.ShowFilesInSubfolders, (tx, r) => {
				r.SetShowFilesInSubfolders(tx, ShowFilesInSubfoldersData.Disabled);
			});
		}

		/// <summary>
		/// With a null callback, only the stored attribute changes; no in-memory repository is
		/// updated by this call.
		/// </summary>
		public Task AddOrUpdateAttributeAsync(IRepository repository, int attributeKey, string value, RepositoryAttributeUpdateOptions options = RepositoryAttributeUpdateOptions.None) {
			return mRepositoryAttributesHelper.AddOrUpdateAttributeAsync(repository, attributeKey, value, options, null);
		}

		public Task DeleteAttributeAsync(IRepository repository, int attributeKey) {
			return mRepositoryAttributesHelper.DeleteAttributeAsync(repository, attributeKey, null);
		}
		#endregion repository attributes

		#region handle domain events

		/// <summary>
		/// When the policy is to sync, the work is delegated to an action that receives this
		/// instance. When the policy is not to sync, an unchanged path only updates the name in an
		/// exclusive transaction. Otherwise, unawaited first-level syncs start for the repository,
		/// for any tracked repository at the new path, and for the parent. Any other policy value
		/// does nothing.
		/// </summary>
		private async Task HandleRepositoryFullPathChangedInFSAsync(Repository repository, DirectoryPath newPath) {
			var policy = mRepositoriesPolicies.FolderFullPathChangedInFSPolicy;
			if (policy == FolderFullPathChangedInFSPolicy.TrySyncRepositoryPathWithFolder) {
				var handleRepositoryPathChangedAction = new HandleRepositoryFullPathChangedInFSAction(mFileSystem, mRepositoriesTree, mTransactionManager, mWorkspaceServiceProvider, this, new HandleRepositoryFullPathChangedInFSActionParams(repository, newPath));
				await handleRepositoryPathChangedAction.ExecuteAsync().ConfigureAwait(false);
			} else if (policy == FolderFullPathChangedInFSPolicy.DoNotSyncRepositoryPathWithFolder) {
				if (repository.DirectoryPath == newPath) {
					using (var tx = await mTransactionManager.StartTransationAsync(TransationType.Exclusive).ConfigureAwait(false)) {
						repository.ChangeName(tx, newPath.Name);
						tx.Commit();
					}
				} else {
					// These calls are not awaited and no error callback is attached; failures are
					// logged inside SyncRepositoryWithFSAsync.
					SyncRepositoryWithFSAsync(repository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly);
					var repoForNewFSPath = mRepositoriesTree.TrGetRepository(newPath);
					if (repoForNewFSPath != null) {
						SyncRepositoryWithFSAsync(repoForNewFSPath, RepositorySyncOptions.UpdateFirstLevelChildrenOnly);
					}
					var parentRepository = repository.Parent;
					if (parentRepository != null) {
						SyncRepositoryWithFSAsync(parentRepository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly);
					}
				}
			}
		}

		/// <summary>
		/// In an async void method, an escaping exception would reach the synchronization context,
		/// so the whole body is wrapped and errors are logged. If the list was never loaded,
		/// calling Add or Remove on null throws, the error is logged, and a later
		/// GetHiddenRepositoryPathsAsync loads the list from the store.
		/// </summary>
		private async void OnRepositoryIsHiddenChangedDomainEventHandler(RepositoryIsHiddenChanged evnt) {
			try {
				using (await mGetHiddenRepositoriesLock.AcquireLockAsync().ConfigureAwait(false)) {
					if (evnt.Repository.IsHidden) {
						// ImmutableList.Add does not check for duplicates, and Remove removes only
						// the first equal path.
						mHiddenRepotoryPaths = mHiddenRepotoryPaths.Add(evnt.Repository.DirectoryPath);
					} else {
						mHiddenRepotoryPaths = mHiddenRepotoryPaths.Remove(evnt.Repository.DirectoryPath);
					}
				}
			} catch (Exception ex) {
				Log.Error(ex, "Error while handling OnRepositoryIsHiddenChangedDomainEvent");
			}
		}

		/// <summary>
		/// A repository is created and attached to a tracked parent only when the path has a
		/// parent. For a path with no parent, only an already-tracked repository is synced.
		/// </summary>
		private async void OnDirectoryCreatedInFSDomainEventHandler(DirectoryCreatedInFS evnt) {
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				DirectoryPath currentPath = null;
				try {
					currentPath = evnt.DirectoryPath;
					Repository repository = mRepositoriesTree.TrGetRepository(currentPath) as Repository;
					DirectoryPath parentPath = currentPath.Parent;
					if (parentPath != null) {
						Repository parentRepo = mRepositoriesTree.TrGetRepository(parentPath) as Repository;
						if (repository == null) {
							repository = mRepositoryFactory.GetOrCreateRepository(currentPath, RepositoryLoadOptions.None);
						}
						if (parentRepo != null) {
							parentRepo.AddChild(repository);
						}
					}
					if (repository != null) {
						// The first-level sync runs unawaited, so the file-system lock is released
						// before the sync finishes.
						SyncRepositoryWithFSAsync(repository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly).ContinueOnDefaultContext().OnError((ex) => {
							Log.Error(ex, "Error while updating repository {0}", repository);
						});
					}
				} catch (Exception ex) {
					Log.Error(ex, "Error while handling OnRepositoryCreatedInFSDomainEvent");
				}
			}
		}

		private async void OnDirectoryDeletedInFSDomainEventHandler(DirectoryDeletedInFS evnt) {
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				try {
					var repository = mRepositoriesTree.TrGetRepository(evnt.DirectoryPath) as Repository;
					if (repository != null) {
						// The directory's existence is checked again rather than trusting the
						// event, so a folder that already exists again is not marked missing. The
						// repository stays in the tree.
						repository.IsMissingInFS = !mFileSystem.DirectoryExists(repository.DirectoryPath);
					}
				} catch (Exception ex) {
					Log.Error(ex, "Error while handling repository deleted in fs");
				}
			}
		}

		private async void OnDirectoryRenamedInFSDomainEventHandler(DirectoryRenamedInFS evnt) {
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				try {
					// A match requires the event's old path to equal a recorded old path and the
					// recorded new path to carry the event's new name. Each match removes its
					// record, so one record swallows exactly one event.
					var repoInfo = mRenameOperations.Items.FirstOrDefault(e => e.RepositoryPath == evnt.DirectoryPath && e.NewRepositoryPath.HasName(evnt.NewName));
					if (repoInfo != null) {
						await mRenameOperations.RemoveAsync(repoInfo).ConfigureAwait(false);
						return;
					}
					var repository = mRepositoryFactory.GetOrCreateRepository(evnt.DirectoryPath, RepositoryLoadOptions.None);
					if (repository != null) {
						// Example: renaming C:\Docs\A to B gives C:\Docs\B. For a root path, the
						// new name alone becomes the path.
						var newPath = repository.DirectoryPath.IsRoot ? evnt.NewName.ToDirectoryPath() : repository.DirectoryPath.ChangeName(evnt.NewName);
						// The handler runs unawaited, so the lock is released before the path
						// change is fully handled. The full-path-changed handler below awaits
						// instead.
						HandleRepositoryFullPathChangedInFSAsync(repository, newPath).ContinueOnDefaultContext().OnError((ex) => {
							Log.Error(ex, "Error while renaming repository");
						});
					}
				} catch (Exception ex) {
					Log.Error(ex, "Error while handling repository renamed in fs");
				}
			}
		}

		private async void OnDirectoryFullPathChangedInFSDomainEventHandler(DirectoryFullPathChangedInFS evnt) {
			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false)) {
				try {
					var repository = mRepositoryFactory.GetOrCreateRepository(evnt.DirectoryPath, RepositoryLoadOptions.None);
					if (repository != null) {
						// Awaited while the file-system lock is held, so another file-system event
						// cannot interleave with this path change.
						await HandleRepositoryFullPathChangedInFSAsync(repository, evnt.NewDirectoryPath).ConfigureAwait(false);
					}
				} catch (Exception ex) {
					Log.Error(ex, "Error while changing repository path");
				}
			}
		}

		/// <summary>
		/// Runs synchronously without the file-system lock, and only for repositories already in
		/// the tree. If reading the directory fails, the error is ignored and DateModified keeps
		/// its previous value.
		/// </summary>
		private void OnDirectoryLastWriteTimeChangedInFSDomainEventHandler(DirectoryLastWriteTimeChangedInFS evnt) {
			var repository = mRepositoriesTree.TrGetRepository(evnt.DirectoryPath) as Repository;
			if (repository != null) {
				try {
					var dirInfo = mFileSystem.GetDirectoryInfo(repository.DirectoryPath.FullPath);
					repository.DateModified = dirInfo.LastWriteTime;
				} catch (Exception) { }
			}
		}
		#endregion handle domain events
	}
}
