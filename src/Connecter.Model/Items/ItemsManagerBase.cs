/*
 * Implements the workspace's item operations: lookups, cataloguing, repository enumeration, file
 * system rename, delete, move and copy, star and hide flags, descriptions, tags, and refreshing
 * cached max file format data. Mutating operations build an action object from the injected
 * services and a params object; most run it through the action execution manager, while the
 * catalogue load and the rename-event relocate execute their actions directly. Semaphores and
 * async locks add throttling on top: file system operations and file system event handlers run one
 * at a time, and star or hide batches are serialized. Repository enumeration waits until
 * LoadCataloguedItemsAsync has finished, because both share a completion source. Message bus
 * handlers registered in the constructor keep cached items in step with repository removals, path
 * changes and file system events.
 */
namespace Connecter.Model.Items
{
	using sybelio.Diagnostics;
	using sybelio.IO;
	using Connecter.DataAccess;
	using Connecter.IO;
	using Connecter.Model;
	using Connecter.Model.BusinessObjects;
	using Connecter.Model.Repositories;
	using Connecter.Threading;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Threading;
	using System.Threading.Tasks;

	public abstract class ItemsManagerBase : IItemsManager
	{
		#region Fields

		/// <summary>
		/// Injected collaborators shared by every operation; actions receive the subset they need
		/// and never get the manager itself.
		/// </summary>
		protected readonly IItemsCache mItemsCache;
		protected readonly IFileSystem mFileSystem;
		protected readonly IItemsFactory mItemsFactory;
		protected readonly IMaxFilesManager mMaxFilesManager;
		protected readonly IPermissionsManager mPermissionsManager;
		protected readonly ITransactionManager mTransactionManager;
		protected readonly IConcurrencyManager mConcurrencyManager;
		protected readonly IItemPathChangeService mItemPathChangeService;
		protected readonly IItemAttributesContainer mItemAttributesContainer;
		protected readonly ICataloguedItemsContainer mCataloguedItemsContainer;
		protected readonly ICachedFileInfoDataProvider mCachedFileInfoProvider;
		protected readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		protected readonly IItemsActionExecutionManager mActionExecutionManager;

		private readonly AsyncLock<IBaseItem> mStarUnstarItemsLock = new AsyncLock<IBaseItem>();
		private readonly AsyncLock<IBaseItem> mHideUnhideItemsLock = new AsyncLock<IBaseItem>();
		/// <summary>
		/// Only one star or unstar batch runs at a time; both methods take this same lock, so a
		/// star never overlaps an unstar.
		/// </summary>
		private readonly AsyncLock mStarUnstarMultipleItemsLock = new AsyncLock();
		/// <summary>
		/// Same rule as the star lock, for hide and unhide batches.
		/// </summary>
		private readonly AsyncLock mHideUnhideMultipeItemsLock = new AsyncLock();
		/// <summary>
		/// Serializes this class's file system mutations (rename, delete, move, copy) with the
		/// created, renamed and deleted event handlers, so a handler never sees an item halfway
		/// through an operation started here.
		/// </summary>
		private readonly AsyncLock mFileSystemOperationsLock = new AsyncLock();
		/// <summary>
		/// Completed by LoadCataloguedItemsAsync whether the load succeeds or throws;
		/// EnumerateItemsFromRepositoryAsync waits on it before enumerating.
		/// </summary>
		private readonly TaskCompletionSource<bool> mCataloguedItemsLoadTaskCS;
		/// <summary>
		/// Up to 4 slots shared by TagItemsAsync, UntagItemsAsync and UntagItemFromAllTagsAsync.
		/// </summary>
		private readonly SemaphoreSlim mTagUntagItemsSemaphor = new SemaphoreSlim(MaxTagUntagItemActionsCount);
		/// <summary>
		/// Bounds how many star or unstar callers may hold a slot; past the slot, the
		/// multiple-items lock still lets only one of them run.
		/// </summary>
		private readonly SemaphoreSlim mItemsStarUnstarSemaphore = new SemaphoreSlim(MaxActionConcurrencyCount);
		private readonly SemaphoreSlim mItemsHideUnhideSemaphore = new SemaphoreSlim(MaxActionConcurrencyCount);
		/// <summary>
		/// Up to 20 description updates at once; the per-item lock taken inside keeps updates to
		/// the same item sequential.
		/// </summary>
		private readonly SemaphoreSlim mItemDescriptionSemaphore = new SemaphoreSlim(MaxActionConcurrencyCount);
		/// <summary>
		/// Lets 2 format data refreshes run together, which bounds the calls to the max files
		/// manager.
		/// </summary>
		private readonly SemaphoreSlim mUpdateFileFormatDataSemaphore = new SemaphoreSlim(MaxUpdateFileDescriptionActionsCount);
		/// <summary>
		/// A count of 1 makes every file description refresh run alone.
		/// </summary>
		private readonly SemaphoreSlim mUpdateFileDescriptionSemaphore = new SemaphoreSlim(1);
		private readonly bool mCollectFileSystemEnumeratorStatistics;
		/// <summary>
		/// Picks the parallel enumerator in EnumerateItemsFromRepositoryAsync; being readonly and
		/// set here, it holds for the instance's lifetime.
		/// </summary>
		private readonly bool mUseParallelItemsEnumerator = true;

		#endregion

		#region Constructors / Destructors

		public ItemsManagerBase(
			IItemsCache itemsCache,
			IFileSystem fileSystem,
			IItemsFactory itemsFactory,
			IPermissionsManager permissionsManager,
			ICachedFileInfoDataProvider cachedFileInfoProvider,
			IMaxFilesManager maxFilesManager,
			IWorkspaceServiceProvider workspaceServiceProvider,
			ITransactionManager transactionManager,
			IItemAttributesContainer itemAttributesContainer,
			ICataloguedItemsContainer cataloguedItemsContainer,
			IConcurrencyManager concurrencyManager,
			IItemsActionExecutionManager actionExecutionManager,
			IItemPathChangeService itemPathChangeService)
		{
			mItemsCache = itemsCache;
			mFileSystem = fileSystem;
			mItemsFactory = itemsFactory;
			mPermissionsManager = permissionsManager;
			mMaxFilesManager = maxFilesManager;
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mCachedFileInfoProvider = cachedFileInfoProvider;
			mTransactionManager = transactionManager;
			mItemAttributesContainer = itemAttributesContainer;
			mCataloguedItemsContainer = cataloguedItemsContainer;
			mItemPathChangeService = itemPathChangeService;
			mConcurrencyManager = concurrencyManager;
			mActionExecutionManager = actionExecutionManager;
			// Starts uncompleted, so an enumeration begun before the catalogue load finishes waits
			// for it.
			mCataloguedItemsLoadTaskCS = new TaskCompletionSource<bool>();

			// Subscriptions start in the constructor, so the instance reacts to messages and
			// events as soon as it exists; the message handlers work inside the transaction the
			// message carries, while the event handlers use their own transactions or none.
			MessageBus.RegistedMessageHandler<RepositoryRemovedMessage>(OnRepositoryRemovedMessageHandler);
			MessageBus.RegistedMessageHandler<RepositoryFullPathChangedMessage>(OnRepositoryFullPathChangedMessageHandler);

			MessageBus.RegisterEventHandler<ItemRenamedInFS>(OnItemRenamedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<ItemCreatedInFS>(OnItemCreatedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<ItemDeletedInFS>(OnItemDeletedInFSFSDomainEventHandler);
			MessageBus.RegisterEventHandler<ItemLastWriteTimeChangedInFS>(OnItemLastWriteChangedInFSDomainEventHandler);
			MessageBus.RegisterEventHandler<RepositoryBranchMissingStateChanged>(OnRepositoryBreanchMissingStateChangedDomainEventHandler);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Collects three independent facts about a path: whether it lies under a root repository,
		/// whether it is catalogued, and whether the file exists on disk.
		/// </summary>
		public async Task<ItemPathInfo> GetItemPathInfoAsync(FilePath filePath)
		{
			var result = new ItemPathInfo(filePath);

			await mWorkspaceServiceProvider
				.StartWorkspaceQueryAsync(queryContext =>
				{
					// Containment is a plain prefix test of the encoded full path against each
					// root repository's encoded path.
					result.IsContained = queryContext
						.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>()
						.Exists(r => filePath.FullPathEnc.StartsWith(r.FullPathEnc));

					// The catalogue lookup runs only for contained paths; for others IsCatalogued
					// keeps the value ItemPathInfo's constructor gave it.
					if (result.IsContained)
					{
						result.IsCatalogued = queryContext
							.GetDataProvider<IReadOnlyItemsDataProvider>()
							.ExistsWithPath(filePath);
					}
				})
				.ConfigureAwait(false);

			// Checked after the workspace query and outside it, so the disk state is read even for
			// paths outside every repository.
			result.ExistsInFS = mFileSystem.FileExists(filePath);

			return result;
		}

		/// <summary>
		/// Scans the catalogued items on a pool thread and returns the first with a matching ID, or
		/// null when none matches; it never queries the store.
		/// </summary>
		public Task<IBaseItem> GetItemByIDAsync(long id)
		{
			return Task.Run(() => mCataloguedItemsContainer.EnumerateItems().FirstOrDefault(i => i.ID == id));
		}

		public Task<IBaseItem> GetItemByGuidAsync(Guid guid)
		{
			// The catalogued items are searched first; only when none matches is the entity loaded
			// from the workspace store and the item built from it. Null when no entity is found.
			return Task.Run(async () =>
			{
				IBaseItem item = mCataloguedItemsContainer.EnumerateItems().FirstOrDefault(i => i.Guid == guid);
				// A null here means the item is not catalogued in memory, so the store is tried
				// next.
				if (item == null)
				{
					var itemEntity = await mWorkspaceServiceProvider
						.StartWorkspaceQueryAsync(queryContext => queryContext
							.GetDataProvider<IReadOnlyItemsDataProvider>()
							.FindByGuid(guid, ItemLoadOptions.None))
						.ConfigureAwait(false);

					if (itemEntity != null)
					{
						// Item construction runs inside a committed concurrent transaction because
						// the factory needs a transaction to build an item from its entity.
						await mTransactionManager
							.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, tx => { item = mItemsFactory.CreateItemFromEntity(tx, itemEntity); })
							.ConfigureAwait(false);
					}
				}

				return item;
			});
		}

		/// <summary>
		/// Both overloads defer to the items factory, which decides whether an existing item is
		/// returned or a new one is built.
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
			// Already catalogued items return at once without running an action, so repeated calls
			// are cheap.
			if (item.IsCatalogued)
				return;

			var action = new CatalogueItemAction(
				mTransactionManager,
				mPermissionsManager,
				mWorkspaceServiceProvider,
				new CatalogueItemActionParams(item));

			await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
		}

		/// <summary>
		/// Meant to run once per instance: the finally block calls SetResult, which throws
		/// InvalidOperationException if the completion source already completed.
		/// </summary>
		public async Task LoadCataloguedItemsAsync()
		{
			try
			{
				var action = new LoadCataloguedItemsAction(
					mItemsFactory,
					mTransactionManager,
					mWorkspaceServiceProvider,
					mItemAttributesContainer,
					mCataloguedItemsContainer);

				await action.ExecuteAsync().ConfigureAwait(false);
			}
			finally
			{
				// Set in finally so a failed load still releases the enumerations waiting on it,
				// rather than blocking them forever.
				mCataloguedItemsLoadTaskCS.SetResult(true);
			}
		}

		/// <summary>
		/// The handler receives items in batches from the chosen enumerator; the call does not
		/// start enumerating until the catalogue load has completed.
		/// </summary>
		public async Task EnumerateItemsFromRepositoryAsync(
			DirectoryPath repositoryPath,
			RepositoryEnumerationOptions options,
			CancellationToken cancellation,
			Action<IEnumerable<IBaseItem>> handler)
		{
			string enumeratorType = mUseParallelItemsEnumerator ? "Parallel" : "Sequential";
			// Both statistics switches take the same field, so statistics are either fully
			// collected or not at all.
			var statisticsCollector = new RepositoryItemsEnumerationStatisticsCollector(
				enumeratorType,
				mCollectFileSystemEnumeratorStatistics,
				mCollectFileSystemEnumeratorStatistics);

			IRepositoryItemsEnumerator enumerator = null;

			if (mUseParallelItemsEnumerator)
			{
				enumerator = new ParallelRepositoryItemsEnumerator(
					mFileSystem,
					mItemsFactory,
					mCataloguedItemsContainer,
					repositoryPath.FullPath,
					options,
					cancellation,
					statisticsCollector,
					handler);
			}
			else
			{
				enumerator = new SequentialRepositoryItemsEnumerator(
					mFileSystem,
					mItemsFactory,
					mCataloguedItemsContainer,
					repositoryPath.FullPath,
					options,
					cancellation,
					statisticsCollector,
					handler);
			}

			// Skips the await when the load already finished; if LoadCataloguedItemsAsync is never
			// called, this await never completes.
			if (mCataloguedItemsLoadTaskCS.Task.Status != TaskStatus.RanToCompletion)
				await mCataloguedItemsLoadTaskCS.Task.ConfigureAwait(false);

			await enumerator.StartAsync().ConfigureAwait(false);
		}

		public async Task RelocateItemAsync(IBaseItem item, FilePath newItemPath)
		{
			// The permission check runs before any action is built, so a refused call throws
			// without touching the file system or store.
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

			await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
		}

		public async Task MergeItemsAsync(IBaseItem source, FilePath targetItemPath)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.MergeItems);

			// The target item is resolved from its path first; the merge action takes both items
			// rather than a path.
			var target = await mItemsFactory.GetItemForAsync(targetItemPath).ConfigureAwait(false);
			var action = new MergeItemsAction(
				mFileSystem,
				mItemsFactory,
				mPermissionsManager,
				mTransactionManager,
				mWorkspaceServiceProvider,
				new MergeItemsActionParams(source, target));

			await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
		}

		public async Task UncatalogueItemsAsync(IEnumerable<IBaseItem> items)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.UncatalogueItems);

			var action = new UncatalogueItemsAction(
				mTransactionManager, 
				mPermissionsManager, 
				mWorkspaceServiceProvider, 
				new UncatalogueItemsActionParams(items));

			await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
		}

		public async Task RateItemAsync(IBaseItem item, ItemRating rating)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.RateItems);

			var action = new RateItemAction(
				mTransactionManager,
				mPermissionsManager, 
				mWorkspaceServiceProvider, 
				new RateItemActionParams(item, rating));

			await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
		}

		/// <summary>
		/// Runs under the file system lock, so this rename, other file system operations and the
		/// event handlers for created, renamed and deleted files cannot interleave.
		/// </summary>
		public async Task RenameItemInFSAsync(IBaseItem item, FileName newName)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.RenameItemInFS);

			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var actionParams = new RenameItemInFSActionParams(item, newName);
				var action = new RenameItemInFSAction(
					mFileSystem,
					mItemsCache,
					mTransactionManager,
					mPermissionsManager,
					mItemPathChangeService,
					mWorkspaceServiceProvider,
					actionParams);

				await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
			}
		}

		public async Task DeleteItemFromFSAsync(IBaseItem item, bool moveToRecycleBin)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.DeleteItemInFS);

			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var action = new DeleteItemFromFSAction(
					mFileSystem,
					mTransactionManager,
					mPermissionsManager,
					mWorkspaceServiceProvider,
					new DeleteItemFromFSActionParams(item, moveToRecycleBin));

				await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Checks the delete permission, as the copy method does, then runs the move under the file
		/// system lock and returns the action's result.
		/// </summary>
		public async Task<ItemResult> MoveItemToRepositoryInFSAsync(IBaseItem item, DirectoryPath repositoryPath, MoveItemToRepositoryOptions options)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.DeleteItemInFS);

			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var action = new MoveItemToRepositoryInFSAction(
					mFileSystem,
					mItemsCache,
					mTransactionManager,
					mPermissionsManager,
					mItemPathChangeService,
					mWorkspaceServiceProvider,
					new MoveItemToRepositoryInFSActionParams(item, repositoryPath, options));

				return await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
			}
		}

		public async Task<ItemResult> CopyItemToRepositoryInFSAsync(IBaseItem item, DirectoryPath repositoryPath, CopyItemToRepositoryOptions options)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.DeleteItemInFS);

			using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var action = new CopyItemToRepositoryInFSAction(
					mFileSystem,
					mItemsFactory,
					mTransactionManager,
					mPermissionsManager,
					mWorkspaceServiceProvider,
					new CopyItemToRepositoryInFSActionParams(item, repositoryPath, options));

				return await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
			}
		}

		public async Task UncatalogueAllMissingItemsAsync()
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.UncatalogueItems);

			var action = new DeleteAllMissingItemsAction(
				mFileSystem,
				mTransactionManager,
				mPermissionsManager,
				mCataloguedItemsContainer,
				mWorkspaceServiceProvider);

			await mActionExecutionManager.ExecuteActionAsync(action).ConfigureAwait(false);
		}

		/// <summary>
		/// Two gates apply: the semaphore caps waiting callers at 20, then the shared lock runs one
		/// star or unstar batch at a time; the slot is released in finally even when the action
		/// throws.
		/// </summary>
		public async Task<IEnumerable<ItemCommandResult>> StarItemsAsync(IEnumerable<IBaseItem> items)
		{
			await mItemsStarUnstarSemaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				using (await mStarUnstarMultipleItemsLock.AcquireLockAsync().ConfigureAwait(false))
				{
					var action = new StarItemsAction(
						mTransactionManager,
						mPermissionsManager,
						mItemAttributesContainer,
						mWorkspaceServiceProvider,
						new StarItemsActionParams(items));

					return await mActionExecutionManager.
						ExecuteActionAsync(action).
						ConfigureAwait(false);
				}
			}
			finally
			{
				mItemsStarUnstarSemaphore.Release();
			}
		}

		public async Task<IEnumerable<ItemCommandResult>> UnstarItemsAsync(IEnumerable<IBaseItem> items)
		{
			await mItemsStarUnstarSemaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				using (await mStarUnstarMultipleItemsLock.AcquireLockAsync().ConfigureAwait(false))
				{
					var action = new UnstarItemsAction(
						mTransactionManager,
						mPermissionsManager,
						mItemAttributesContainer,
						mWorkspaceServiceProvider,
						new UnstarItemsActionParams(items));

					return await mActionExecutionManager.
						ExecuteActionAsync(action).
						ConfigureAwait(false);
				}
			}
			finally
			{
				mItemsStarUnstarSemaphore.Release();
			}
		}

		/// <summary>
		/// Mirrors StarItemsAsync with the hide semaphore and lock, shared with UnhideItemsAsync.
		/// </summary>
		public async Task<IEnumerable<ItemCommandResult>> HideItemsAsync(IEnumerable<IBaseItem> items)
		{
			await mItemsHideUnhideSemaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				using (await mHideUnhideMultipeItemsLock.AcquireLockAsync().ConfigureAwait(false))
				{
					var action = new HideItemsAction(
						mTransactionManager,
						mPermissionsManager,
						mItemAttributesContainer,
						mWorkspaceServiceProvider,
						new HideItemsActionParams(items));

					return await mActionExecutionManager.
						ExecuteActionAsync(action).
						ConfigureAwait(false);
				}
			}
			finally
			{
				mItemsHideUnhideSemaphore.Release();
			}
		}

		public async Task<IEnumerable<ItemCommandResult>> UnhideItemsAsync(IEnumerable<IBaseItem> items)
		{
			await mItemsHideUnhideSemaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				using (await mHideUnhideMultipeItemsLock.AcquireLockAsync().ConfigureAwait(false))
				{
					var action = new UnhideItemsAction(
						mTransactionManager,
						mPermissionsManager,
						mItemAttributesContainer,
						mWorkspaceServiceProvider,
						new UnhideItemsActionParams(items));

					return await mActionExecutionManager.
						ExecuteActionAsync(action).
						ConfigureAwait(false);
				}
			}
			finally
			{
				mItemsHideUnhideSemaphore.Release();
			}
		}

		/// <summary>
		/// The permission is checked before waiting on the semaphore, so a refused call never takes
		/// a slot.
		/// </summary>
		public async Task SetItemDescriptionAsync(IBaseItem item, string description)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.UpdateDescription);

			await mItemDescriptionSemaphore.WaitAsync().ConfigureAwait(false);
			try
			{
				// The per-item lock from the concurrency manager serializes updates to one item,
				// while other items proceed in parallel up to the semaphore's limit.
				using (await mConcurrencyManager.AcquireLockForItemAsync(item).ConfigureAwait(false))
				{
					var actionParams = new SetItemDescriptionActionParams(item, description);
					
					var action = new SetItemDescriptionAction(
						mTransactionManager,
						mPermissionsManager,
						mWorkspaceServiceProvider,
						actionParams);

					await mActionExecutionManager.
						ExecuteActionAsync(action).
						ConfigureAwait(false);
				}
			}
			finally
			{
				mItemDescriptionSemaphore.Release();
			}
		}

		/// <summary>
		/// The disposable returned by AcquireSlotAsync frees the tag slot when the using block
		/// ends, including after an exception.
		/// </summary>
		public async Task<TagItemsResult> TagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.AddItemsToTag);

			using (await mTagUntagItemsSemaphor.AcquireSlotAsync().ConfigureAwait(false))
			{
				var action = new TagItemsAction(
					mTransactionManager,
					mPermissionsManager,
					mWorkspaceServiceProvider,
					new TagItemsActionParams(items, tag));

				return await mActionExecutionManager.
					ExecuteActionAsync(action).
					ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Shares the 4 tag slots with tagging, so tag and untag calls together never exceed 4
		/// running actions.
		/// </summary>
		public async Task UntagItemsAsync(IEnumerable<IBaseItem> items, ITag tag)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.RemoveItemsFromTag);

			using (await mTagUntagItemsSemaphor.AcquireSlotAsync().ConfigureAwait(false))
			{
				var action = new UntagItemsAction(
					mPermissionsManager,
					mTransactionManager,
					mWorkspaceServiceProvider,
					new UntagItemsActionParams(items, tag));

				await mActionExecutionManager.
					ExecuteActionAsync(action).
					ConfigureAwait(false);
			}
		}

		public async Task UntagItemFromAllTagsAsync(IBaseItem item)
		{
			mPermissionsManager.VerifyPermissions(ItemPermissions.RemoveItemsFromTag);

			using (await mTagUntagItemsSemaphor.AcquireSlotAsync().ConfigureAwait(false))
			{
				var action = new UntagItemFromAllTagsAction(
					mPermissionsManager, 
					mTransactionManager, 
					mWorkspaceServiceProvider,
					new UntagItemFromAllTagsActionParams(item));

				await mActionExecutionManager.
					ExecuteActionAsync(action).
					ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Fills the item's max file format data (version and renderer), first from the file info
		/// cache and then, when the cache is stale or incomplete, from the max files manager,
		/// writing fresh values back to the cache.
		/// </summary>
		public async Task UpdateFileFormatDataAsync(IBaseItem item, CancellationToken cancellation)
		{
			// Items that are not max files, or whose file is missing, return at once without
			// taking a slot.
			if (!item.IsMaxFile() || item.IsFileMissingInFS)
				return;

			// If cancellation fires while waiting, the wait throws before the try, so no slot is
			// taken and none is released.
			await mUpdateFileFormatDataSemaphore
				.WaitAsync(cancellation)
				.ConfigureAwait(false);

			try
			{
				var cacheObj = await mCachedFileInfoProvider
					.GetMaxFileInfoAsync(item.FilePath, cancellation)
					.ConfigureAwait(false);

				// Throws InvalidCastException when the item's format data is of another type; the
				// IsMaxFile check above guards the usual case.
				var formatData = (MaxFileFormatData)item.FileFormatData;
				// Cached values are applied first, so the item shows the cached data even if the
				// later fresh read fails or returns early.
				if (cacheObj.IsValidCacheObject)
				{
					formatData.MaxVersion = cacheObj.MaxVersion;
					if (Model.Renderers.TryGetRendererInfoForInitials(cacheObj.Renderer, out var cachedRenderer)) formatData.Renderer = cachedRenderer;
				}

				cancellation.ThrowIfCancellationRequested();

				var fileIdentity = mFileSystem.GetFileIdentity(item.FilePath.FullPath, false);
				// A null identity ends the method and leaves whatever the cache supplied.
				if (fileIdentity == null)
					return;

				// Fresh data is read when any test fails; for example, a valid cache holding both
				// values whose stored identity differs from the file's current identity (the file
				// changed) triggers a re-read.
				if (!cacheObj.IsValidCacheObject || 
					!cacheObj.FileIdentity.Equals(fileIdentity) ||
					!cacheObj.HasCachedRenderer ||
					!cacheObj.HasCachedMaxVersion)
				{
					cancellation.ThrowIfCancellationRequested();

					var maxVersion = String.Empty;
					RendererInfo maxRenderer = null;

					var versionResult = await mMaxFilesManager.GetMaxFileVersionAsync(item.FilePath, cancellation).ConfigureAwait(false);
					// A version failure logs and returns, so the format data keeps the cached
					// values and the cache is not written.
					if (!versionResult.IsSuccessful)
					{
						Log.Error("can't get max file version for " + item.FilePath);
						return;
					}

					maxVersion = versionResult.Value;
					var rendererResult = await mMaxFilesManager.GetMaxFileRendererAsync(item.FilePath, cancellation).ConfigureAwait(false);
					// A renderer failure only logs: the version is still stored, with a null
					// renderer on the item and null initials in the cache.
					if (rendererResult.IsSuccessful) maxRenderer = rendererResult.Value;
					else
					{
						Log.Error("can't get max file renderer for " + item.FilePath);
					}

					cancellation.ThrowIfCancellationRequested();

					// Both values are assigned together only after the last cancellation check, so
					// a cancelled call never leaves a half-updated pair.
					formatData.MaxVersion = maxVersion;
					formatData.Renderer = maxRenderer;

					// Stores the new values under the current file identity, which makes later
					// calls for an unchanged file take the cached path.
					mCachedFileInfoProvider.UpdateMaxFileInfoAsync(
						item.FilePath,
						fileIdentity,
						maxVersion,
						maxRenderer?.Initials);
				}

				cancellation.ThrowIfCancellationRequested();
			}
			finally
			{
				// Released in finally, since the early returns and cancellation exceptions above
				// all exit through the try.
				mUpdateFileFormatDataSemaphore.Release();
			}
		}

		public async Task UpdateFileDescriptionAsync(IBaseItem item, CancellationToken cancellation)
		{
			// One file description refresh at a time, across all items.
			using (await mUpdateFileDescriptionSemaphore.AcquireSlotAsync().ConfigureAwait(false))
			{
				item.FileDescription.Refresh();
			}
		}

		/// <summary>
		/// Called from the rename event handler while the file system lock is held, so an override
		/// also runs under that lock.
		/// </summary>
		protected virtual async Task HandleItemRenamedInFSAsnc(BaseItem item, string newFileName)
		{
			Action<ITransaction> txAction = null;
			// When the current file name equals the new one, the name is set through an exclusive
			// committed transaction and no relocate action runs.
			if (item.FileName.Equals(newFileName))
			{
				txAction = tx => item.ChangeFileName(tx, FileName.Create(newFileName));

				await mTransactionManager.ExecuteTransactionAsync(
					Connecter.Model.TransationType.Exclusive, TransactionOptions.Commit, txAction)
					.ConfigureAwait(false);
				return;
			}

			// The new path keeps the item's directory and swaps only the file name.
			var actionParams = new RelocateItemActionParams(
				item, item.DirectoryPath.GetFilePath(newFileName));

			var action = new RelocateItemAction(
				mFileSystem,
				mItemsCache,
				mTransactionManager,
				mPermissionsManager,
				mItemPathChangeService,
				mWorkspaceServiceProvider,
				actionParams);

			// Executed directly instead of through the action execution manager.
			await action.ExecuteAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Hook for subclasses, for a relocate, rename or move that changes an item's path. The
		/// current actions take no such callback (the item and tag entities add these workspace
		/// events themselves), so none of these hooks is called. The base does nothing.
		/// </summary>
		protected virtual void OnItemFullPathChanged(IWorkspaceCommandContext commandContext, ItemPathChange change)
		{
		}

		/// <summary>
		/// Like OnItemFullPathChanged, these remaining hooks are empty in the base class, for
		/// subclasses to override.
		/// </summary>
		protected virtual void OnItemDescriptionChanged(IWorkspaceCommandContext commandContext, ItemDescriptionChange change)
		{
		}

		protected virtual void OnItemRatingChanged(
			IWorkspaceCommandContext commandContext,
			ItemEntity item,
			ItemRatingChange change)
		{
		}

		protected virtual void OnItemsTagged(IWorkspaceCommandContext commandContext, TagItemsInWorkspaceResult tagItemsResult)
		{
		}

		protected virtual void OnItemsUntagged(
			IWorkspaceCommandContext commandContext, 
			IEnumerable<ItemEntity> items, 
			TagEntity tag)
		{
		}

		/// <summary>
		/// Uncatalogues every cached item under the removed repository's directory, including
		/// subdirectories.
		/// </summary>
		private void OnRepositoryRemovedMessageHandler(RepositoryRemovedMessage message)
		{
			// The message's transaction is used, so these changes commit or roll back together
			// with the repository removal.
			ITransaction tx = message.Transaction;

			var treeItems = mItemsCache.Items.Where(
				i => i.FilePath.IsContainedInDirectory(message.Repository.DirectoryPath, true));

			foreach (var item in treeItems)
			{
				// Attributes are cleared before uncataloguing, both in the same transaction.
				item.ClearAttributes(tx);
				item.Uncatalogue(tx);
			}
		}

		/// <summary>
		/// Remaps cached item paths from the old repository path to the new one inside the
		/// message's transaction.
		/// </summary>
		private void OnRepositoryFullPathChangedMessageHandler(RepositoryFullPathChangedMessage message)
		{
			mItemPathChangeService.ChangeDirectoryPath(
				message.Transaction,
				message.OldRepositoryPath,
				message.Repository.DirectoryPath);
		}

		/// <summary>
		/// As an async void handler nothing awaits it, so every exception is caught and logged here
		/// instead of escaping.
		/// </summary>
		private async void OnItemCreatedInFSDomainEventHandler(ItemCreatedInFS evnt)
		{
			try
			{
				using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
				{
					var item = default(BaseItem);
					// Only items already in the cache are updated; an event for an unknown path is
					// ignored.
					if (mItemsCache.TryGetItem(evnt.ItemPath, out item))
					{
						// The flag is recomputed from the disk instead of set to false, so a file
						// removed again before the handler runs still reads as missing.
						item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while handling ItemCreatedInFS");
			}
		}

		/// <summary>
		/// The item is resolved from the event's path through the factory, then renamed under the
		/// file system lock.
		/// </summary>
		private async void OnItemRenamedInFSDomainEventHandler(ItemRenamedInFS evnt)
		{
			try
			{
				using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
				{
					var newItem = mItemsFactory.GetItemFor(evnt.ItemPath);
					await HandleItemRenamedInFSAsnc(newItem, evnt.NewName.Value).ConfigureAwait(false);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while handling ItemRenamedInFS");
			}
		}

		/// <summary>
		/// Shares the created handler's logic: the missing flag always comes from a fresh existence
		/// check, not from the event kind.
		/// </summary>
		private async void OnItemDeletedInFSFSDomainEventHandler(ItemDeletedInFS evnt)
		{
			try
			{
				using (await mFileSystemOperationsLock.AcquireLockAsync().ConfigureAwait(false))
				{
					var item = default(BaseItem);
					if (mItemsCache.TryGetItem(evnt.ItemPath, out item))
					{
						item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while handling ItemDeletedInFS");
			}
		}

		/// <summary>
		/// Runs synchronously without the file system lock and refreshes only cached items' file
		/// descriptions.
		/// </summary>
		private void OnItemLastWriteChangedInFSDomainEventHandler(ItemLastWriteTimeChangedInFS evnt)
		{
			var item = default(BaseItem);
			if (mItemsCache.TryGetItem(evnt.ItemPath, out item))
			{
				item.FileDescription.Refresh();
			}
		}

		/// <summary>
		/// Updates the missing flag of every cached item under the branch parent's directory,
		/// including subdirectories.
		/// </summary>
		private void OnRepositoryBreanchMissingStateChangedDomainEventHandler(RepositoryBranchMissingStateChanged evnt)
		{
			var parent = evnt.BranchParent;
			var items = mItemsCache.Items.Where(
				i => i.FilePath.IsContainedInDirectory(parent.DirectoryPath, true));

			// A missing parent implies every file under it is missing, so no disk checks are made.
			if (parent.IsMissingInFS)
			{
				foreach (var item in items)
				{
					item.IsFileMissingInFS = true;
				}
			}
			else
			{
				// A parent that reappeared does not mean each file did, so every item is checked
				// on disk.
				foreach (var item in items)
				{
					item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
				}
			}
		}

		#endregion

		#region Members

		/// <summary>
		/// Limit for each of the star/unstar, hide/unhide and description semaphores; each has its
		/// own semaphore.
		/// </summary>
		private const int MaxActionConcurrencyCount = 20;
		/// <summary>
		/// Concurrent slots shared by the tag, untag and untag-from-all-tags operations.
		/// </summary>
		private const int MaxTagUntagItemActionsCount = 4;
		/// <summary>
		/// Count for the file format data semaphore, so at most 2 format refreshes run together.
		/// </summary>
		private const int MaxUpdateFileDescriptionActionsCount = 2;

		#endregion
	}
}
