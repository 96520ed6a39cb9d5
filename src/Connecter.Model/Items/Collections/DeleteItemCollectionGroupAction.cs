/*
 * Deletes an items collection group and the collections it holds, first from the stored workspace
 * data and then from the in-memory containers. ExecuteAsync runs everything inside one committed
 * concurrent transaction. A workspace command that saves its changes deletes the collection
 * entities by ID and then the group entity, and the containers are updated only after that awaited
 * command. The params object supplies the group that every step reads.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items.Collections
{
	internal class DeleteItemCollectionGroupAction
	{
		private ItemsCollectionGroup Group { get { return mParams.Group; } }

		private readonly ITransactionManager mTransactionManager;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly ItemCollectionsContainer mItemsCollectionsContainer;
		private readonly ItemCollectionGroupsContainer mItemsCollectionGroupsContainer;
		private readonly DeleteItemCollectionGroupActionParams mParams;

		public DeleteItemCollectionGroupAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, ItemCollectionsContainer itemsCollectionsContainer, ItemCollectionGroupsContainer itemsCollectionGroupsContainer, DeleteItemCollectionGroupActionParams prms)
		{
			mTransactionManager = transactionManager;
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mItemsCollectionsContainer = itemsCollectionsContainer;
			mItemsCollectionGroupsContainer = itemsCollectionGroupsContainer;
			mParams = prms;
		}

		public async Task ExecuteAsync()
		{
			await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async tx =>
			{
				await RemoveGroupAndCollectionsFromWorkspaceAsync().ConfigureAwait(continueOnCapturedContext: false);

				// Skips the container Remove call when the group holds no collections.
				if (Group.Collections.Any())
				{ mItemsCollectionsContainer.Remove(Group.Collections); }

				mItemsCollectionGroupsContainer.Remove(Group);
			}).ConfigureAwait(continueOnCapturedContext: false);
		}

		private Task RemoveGroupAndCollectionsFromWorkspaceAsync()
		{
			return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
			{
				// Collections are deleted before the group entity, inside the same saving
				// workspace command.
				DeleteCollectionsFromWorkspace(ctx);

				var collectionEntity = ctx.ItemsCollectionGroupsDataProvider().GetByID(Group.ID);

				// If no stored group entity exists, the command ends here, and the collection
				// deletions made just above are not undone.
				if (collectionEntity == null) { return; }

				ctx.ItemsCollectionGroupsDataProvider().Delete(collectionEntity);
			});
		}

		private void DeleteCollectionsFromWorkspace(IWorkspaceCommandContext ctx)
		{
			var itemsCollectionIDs = Group.Collections.Select(c => c.ID).ToArray();

			// For an empty group, no data provider query is issued.
			if (!itemsCollectionIDs.Any())
			{ return; }

			// Only the entities that GetByIDs returns are deleted, so an ID with no stored entity
			// is passed over.
			var entities = ctx.ItemsCollectionsDataProvider().GetByIDs(itemsCollectionIDs);

			foreach(var entity in entities)
			{ ctx.ItemsCollectionsDataProvider().Delete(entity); }
		}
	}

	internal class DeleteItemCollectionGroupActionParams
	{
		public ItemsCollectionGroup Group { get; private set; }

		public DeleteItemCollectionGroupActionParams(ItemsCollectionGroup group)
		{ Group = group; }
	}
}
