/*
 * Adds a new item collection. Inside a committed concurrent transaction it runs a workspace
 * command with the SaveChanges option, which stores a collection entity holding the requested name
 * and optional group ID. It then builds an ItemsCollection from that entity's ID, attaches it to
 * the given group through the transaction handle, and adds it to the shared collections container.
 * The params object supplies the name and group, and a null group means the collection has none.
 */
using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;

namespace Connecter.Model.Items.Collections
{
    internal class AddItemCollectionAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ItemCollectionsContainer mItemsCollectionsContainer;
        private readonly AddItemCollectionActionParams mParams;

        public AddItemCollectionAction(
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ItemCollectionsContainer itemsCollectionsContainer,
            AddItemCollectionActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItemsCollectionsContainer = itemsCollectionsContainer;
            mParams = prms;
        }
        public Task<ItemsCollection> ExecuteAsync()
        {
            return mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                async tx =>
                    {
                        // The entity is stored before the in-memory collection is built, so the
                        // collection can take the ID the entity holds once the workspace command
                        // returns.
                        var collectionEntity = await
                            AddCollectionToWorkspaceAsync().ConfigureAwait(false);

                        var collection = new ItemsCollection(collectionEntity.ID, mParams.Name);
                        // With no group, the collection goes only into the container, and its
                        // entity's group reference is null, matching GetGroupID.
                        if(mParams.Group != null)
                        {
                            mParams.Group.AddCollection(tx, collection);
                        }
                        mItemsCollectionsContainer.Add(collection);

                        return collection;
                    });
                               
        }

        private async Task<ItemCollectionEntity> AddCollectionToWorkspaceAsync()
        {
            return await
                mWorkspaceServiceProvider.StartWorkspaceCommandAsync<ItemCollectionEntity>
                    (WorkspaceCommandOptions.SaveChanges,
                    ctx =>
                        {
                            ItemCollectionEntity entity = new ItemCollectionEntity(mParams.Name, GetGroupID());
                            ctx.ItemsCollectionsDataProvider().Add(entity);
                            return entity;
                        })
                        .ConfigureAwait(false);

        }

        /// <summary>
        /// Returns null when no group was given, otherwise the group's ID. For example, a group
        /// with ID 7 yields 7.
        /// </summary>
        private long? GetGroupID()
        {
            if(mParams.Group == null)
            {
                return null;
            }
            return mParams.Group.ID;
        }
    }

    /// <summary>
    /// Immutable inputs for the add action. Group may be null, meaning the collection belongs to no
    /// group.
    /// </summary>
    internal class AddItemCollectionActionParams
    {
        public string Name { get; private set; }

        public ItemsCollectionGroup Group { get; private set; }

        public AddItemCollectionActionParams(string name, ItemsCollectionGroup group)
        {
            Name = name;
            Group = group;
        }
    }
}
