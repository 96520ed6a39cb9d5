/*
 * Creates a new collection group. Inside a committed concurrent transaction it runs a workspace
 * command with the SaveChanges option, which adds a group entity carrying the requested name. It
 * then builds an ItemsCollectionGroup from that entity's ID and the same name and adds it to the
 * shared groups container. ExecuteAsync returns the result typed as IItemsCollectionGroup, and the
 * transaction handle is not used inside the body.
 */
using System;
using Connecter.Model.BusinessObjects;
using System.Threading.Tasks;
using Connecter.DataAccess;

namespace Connecter.Model.Items.Collections
{
    internal class AddItemCollectionsGroupAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ItemCollectionGroupsContainer mItemsCollectionGroupsContainer;
        private readonly AddItemCollectionsGroupActionParams mParams;

        public AddItemCollectionsGroupAction(
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ItemCollectionGroupsContainer itemsCollectionGroupsContainer,
            AddItemCollectionsGroupActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItemsCollectionGroupsContainer = itemsCollectionGroupsContainer;
            mParams = prms;
        }

        public async Task<IItemsCollectionGroup> ExecuteAsync()
        {
            var group = await 
                mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                async tx =>
                    {
                        var collectionGroup = await
                            AddGroupAsync().ConfigureAwait(false);

                        return collectionGroup;
                    }).ConfigureAwait(false);

            return group;
        }

        /// <summary>
        /// The entity is stored first so the in-memory group can take its ID. If the workspace
        /// command throws, the Add below is never reached, so the container is left unchanged.
        /// </summary>
        private async Task<ItemsCollectionGroup> AddGroupAsync()
        {
            var groupEntity = await
                AddGroupToWorkspaceAsync()
                    .ConfigureAwait(false);


            var group = new ItemsCollectionGroup(groupEntity.ID, mParams.Name);
            mItemsCollectionGroupsContainer.Add(group);
            return group;
        }

        /// <summary>
        /// Returns the command's task directly without awaiting it here, so no ConfigureAwait
        /// applies at this level. AddGroupAsync awaits it with ConfigureAwait(false).
        /// </summary>
        private Task<ItemCollectionGroupEntity> AddGroupToWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync<ItemCollectionGroupEntity>
                (WorkspaceCommandOptions.SaveChanges,
                ctx =>
                    {
                        ItemCollectionGroupEntity entity = new ItemCollectionGroupEntity(mParams.Name);
                        ctx.ItemsCollectionGroupsDataProvider().Add(entity);
                        return entity;
                    });
        }


    }
}
