/*
 * Handles requests on item collections and their groups for the active workspace. Each request
 * becomes an action object, built from the transaction manager, the workspace service provider and
 * the shared collection and group containers, and is then run. Every public operation, and the
 * internal cleanup on catalogue changes, first takes the same async lock, so no two actions run at
 * once. The constructor decides once whether collections are supported. Only in that case does it
 * subscribe to catalogue changes. An item becoming uncatalogued then drops its ID from every
 * loaded collection in one committed transaction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Collections
{
	/// <summary>
	/// Shared creation policy gives one instance per composition container, so every importer uses
	/// the same lock, containers and event subscription.
	/// </summary>
	[Export(typeof(IItemCollectionsManager)), PartCreationPolicy(CreationPolicy.Shared)]
	internal class ItemCollectionsManager : IItemCollectionsManager
	{
		#region Fields

		/// <summary>
		/// Held across the whole of each operation, awaits included, so a later request waits until
		/// the running action has finished with the containers.
		/// </summary>
		private readonly Threading.AsyncLock mOperationsLock = new Threading.AsyncLock();

		private readonly ITransactionManager mTransactionManager;

		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

		private readonly ItemCollectionsContainer mItemsCollectionsContainer;

		private readonly ItemCollectionGroupsContainer mItemsCollectionGroupsContainer;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Set only in the constructor. It is true only for a Teamwork workspace with an active
		/// user. The operations below do not check it themselves.
		/// </summary>
		public bool SupportsCollections { get; private set; }

		#endregion Properties

		#region Constructors

		[ImportingConstructor]
		public ItemCollectionsManager(
			ITransactionManager transactionManager,
			Teamwork.ITeamworkModuleState teamworkModuleState,
			IWorkspaceServiceProvider workspaceServiceProvider,
			ItemCollectionsContainer itemsCollectionsContainer,
			ItemCollectionGroupsContainer itemsCollectionGroupsContainer)
		{
			mTransactionManager = transactionManager;
			mWorkspaceServiceProvider = workspaceServiceProvider;

			mItemsCollectionsContainer = itemsCollectionsContainer;
			mItemsCollectionGroupsContainer = itemsCollectionGroupsContainer;

			// All three checks must pass: an active workspace exists, it is of Teamwork type, and
			// a user is signed in. If any fails, the flag stays false and no handler is
			// registered.
			if (teamworkModuleState.ActiveWorkspace != null &&
				teamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.Teamwork &&
				teamworkModuleState.ActiveUser != null)
			{
				SupportsCollections = true;

				// Registered only in the supported case, so uncatalogued items are removed from
				// collections only for Teamwork sessions.
				MessageBus.RegisterEventHandler<ItemIsCataloguedChanged>(OnItemIsCataloguedChangedEventHandler);
			}
		}

		#endregion Constructors

		#region Interface Implementations

		#region IItemsCollectionsManager

		public async Task LoadCollectionsAsync()
		{
			// Because of ConfigureAwait(false), the code after the await may resume on a pool
			// thread rather than the caller's context.
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var loadAction =
					new LoadCollectionsAction(
						mWorkspaceServiceProvider,
						mItemsCollectionsContainer,
						mItemsCollectionGroupsContainer);

				// Takes no transaction manager, unlike the other actions. It fills both containers
				// from the workspace services.
				await loadAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task<IItemsCollectionGroup> AddGroupAsync(string name)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var addGroupAction =
					new AddItemCollectionsGroupAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						mItemsCollectionGroupsContainer,
						new AddItemCollectionsGroupActionParams(name));

				return await addGroupAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task<IItemsCollection> AddCollectionAsync(string name, IItemsCollectionGroup group)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				// A null group is passed on as null, which leaves the new collection outside any
				// group.
				var groupObject = default(ItemsCollectionGroup);

				if (group != null)
				{
					// Throws InvalidCastException if the group is some other implementation of the
					// interface.
					groupObject = (ItemsCollectionGroup)group;
				}

				var addCollectionAction =
					new AddItemCollectionAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						mItemsCollectionsContainer,
						new AddItemCollectionActionParams(name, groupObject));

				return await addCollectionAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task DeleteGroupAsync(IItemsCollectionGroup group)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var deleteCollectionGroupAction =
					new DeleteItemCollectionGroupAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						mItemsCollectionsContainer,
						mItemsCollectionGroupsContainer,
						new DeleteItemCollectionGroupActionParams((ItemsCollectionGroup)group));

				await deleteCollectionGroupAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task DeleteCollectionAsync(IItemsCollection collection)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var deleteCollectionAction =
					new DeleteItemCollectionAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						mItemsCollectionsContainer,
						new DeleteItemCollectionActionParams((ItemsCollection)collection));

				await deleteCollectionAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task RenameGroupAsync(IItemsCollectionGroup group, string name)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var renameCollectionGroupAction =
					new RenameItemCollectionGroupAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new RenameItemCollectionGroupActionParams((ItemsCollectionGroup)group, name));

				await renameCollectionGroupAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task RenameCollectionAsync(IItemsCollection collection, string name)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var renameCollectionAction =
					new RenameCollectionAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new RenameCollectionActionParams((ItemsCollection)collection, name));

				await renameCollectionAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task AddCollectionsToGroupAsync(
			IItemsCollectionGroup group,
			IEnumerable<IItemsCollection> collections)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var addCollectionsToGroupAction =
					new AddCollectionsToGroupAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new AddCollectionsToGroupActionParams(
							(ItemsCollectionGroup)group,
							collections.Cast<ItemsCollection>().ToArray()));

				await addCollectionsToGroupAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task RemoveAllCollectionsFromGroupAsync(IItemsCollectionGroup group)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var removeCollectionsFromGroupAction =
					new RemoveCollectionsFromGroupAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new RemoveAllCollectionsFromGroupActionParams((ItemsCollectionGroup)group, group.Collections.Cast<ItemsCollection>().ToArray()));

				await removeCollectionsFromGroupAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task RemoveCollectionsFromGroupsAsync(IEnumerable<IItemsCollection> collections)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				// Collections outside any group are dropped, and the rest are bucketed by group.
				// For example, A and B in G1, C in G2 and D ungrouped give the pairs (G1, [A, B])
				// and (G2, [C]).
				var groupsCollectionsPairs =
					collections
						.Where(c => c.IsInGroup())
						.GroupBy(g => g.Group)
						.Select(g => new GroupCollectionsPair((ItemsCollectionGroup)g.Key, g.Cast<ItemsCollection>().ToArray()))
						.ToArray();

				var removeCollectionsFromGroupAction =
					new RemoveCollectionsFromGroupAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new RemoveAllCollectionsFromGroupActionParams(groupsCollectionsPairs));

				await removeCollectionsFromGroupAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task RemoveCollectionsFromGroupAsync(
			IItemsCollectionGroup group,
			IEnumerable<IItemsCollection> collections)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var removeCollectionsFromGroupAction =
					new RemoveCollectionsFromGroupAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new RemoveAllCollectionsFromGroupActionParams(
							(ItemsCollectionGroup)group,
							collections.Cast<ItemsCollection>().ToArray()));

				await removeCollectionsFromGroupAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task AddItemsToCollectionAsync(IEnumerable<IBaseItem> items, IItemsCollection collection)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var addItemsToCollectionAction =
					new AddItemsToCollectionAction(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new AddItemsToCollectionActionParams(
							(ItemsCollection)collection,
							items.Cast<BaseItem>().ToArray()));

				await addItemsToCollectionAction.ExecuteAsync().ConfigureAwait(false);
			}
		}

		public async Task RemoveItemsFromCollectionsAsync(
			IEnumerable<IBaseItem> items,
			IEnumerable<IItemsCollection> collections)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				var action =
					new RemoveItemsFromCollectionsActions(
						mTransactionManager,
						mWorkspaceServiceProvider,
						new RemoveItemsFromCollectionsActionsParams(
							collections.Cast<ItemsCollection>().ToArray(),
							items.Cast<BaseItem>().ToArray()));

				await action.ExecuteAsync().ConfigureAwait(false);
			}
		}

		#endregion

		#endregion Interface Implementations

		#region Implementation

		/// <summary>
		/// Internal cleanup for an item that is no longer catalogued. It takes the same lock as the
		/// public operations, so it cannot interleave with them.
		/// </summary>
		private async Task RemoveItemIDFromCollectionsAsync(long itemID)
		{
			using (await mOperationsLock.AcquireLockAsync().ConfigureAwait(false))
			{
				// One concurrent transaction with the Commit option covers the removal from all
				// collections.
				await mTransactionManager.ExecuteConcurrentTransactionAsync(
					TransactionOptions.Commit,
					async tx =>
					{
						// An exception is logged and not rethrown, so the delegate still
						// completes. Collections after the failing one are not visited.
						try
						{
							// Walks every collection held in memory, whether or not it actually
							// contains the ID.
							foreach (ItemsCollection collection in mItemsCollectionsContainer)
							{
								collection.RemoveItemID(tx, itemID);
							}
						}
						catch (Exception ex)
						{
							sybelio.Diagnostics.Log.Error(ex, "Error while removing uncatalogued items");
						}
					})
					.ConfigureAwait(false);
			}
		}

		private void OnItemIsCataloguedChangedEventHandler(ItemIsCataloguedChanged evnt)
		{
			// Only the change to uncatalogued triggers work. An item becoming catalogued leaves
			// collections untouched.
			if (evnt.IsCatalogued == false)
			{
				// Not awaited, so the handler returns at once and the removal runs whenever the
				// lock becomes free.
				RemoveItemIDFromCollectionsAsync(evnt.ItemID);
			}
		}

		#endregion Implementation
	}
}
