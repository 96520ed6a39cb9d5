namespace Connecter.Model.Items.CustomProperties
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Removes every custom property from each given item, first from the stored workspace records
    /// and then from the in-memory items, inside one exclusive transaction.
    /// </summary>
    internal class RemoveCustomPropertiesFromItemsAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveCustomPropertiesFromItemsActionParams mParams;

        public RemoveCustomPropertiesFromItemsAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RemoveCustomPropertiesFromItemsActionParams prms)
        {
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            // We should update the Workspace first, because otherwise the ItemRemoved event on the BaseItem
            // will not be fired: the order is important, because the CustomPropertyValue uses the property instance
            // definition id and this one needs to exist when the CustomPropertyInstance is removed. Otherwise 
            // the CustomPropertyValue will fail as it will miss the definition. 
            await mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                // Update workspace first.
                await this.RemovePropertiesFromItemsInWorkspaceAsync().ConfigureAwait(false);

                // Update the model objects.
                foreach (var item in this.mParams.Items)
                {
                    item.RemoveAllCustomProperties(tx);
                }
            });
        }

        /// <summary>
        /// Runs a single workspace command that deletes the stored instances of every item in turn.
        /// </summary>
        private Task RemovePropertiesFromItemsInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (ctx) =>
            {
                foreach (var item in this.mParams.Items)
                {
                    RemovePropertiesFromItem(ctx, item);
                }
            });
        }

        private static void RemovePropertiesFromItem(IWorkspaceCommandContext ctx, BaseItem item)
        {
            // Stored instances whose definition is not among the item's current custom properties
            // are left in place, as no definition can be passed to PrepareForDeletion for them.
            var pispEntities = ctx.CustomPropertyInstancesDataProvider().GetPropertiesForItemByID(item.ID);

            foreach (var entity in pispEntities)
            {
                // Looks the definition up on the in-memory item, which has not been changed yet
                // because the workspace runs before RemoveAllCustomProperties.
                var def = item.CustomProperties.Select(p => p.Definition).FirstOrDefault(d => d.ID == entity.CustomPropertyDefinitionID);

                if (def != null)
                {
                    // The definition has to be supplied here while it still exists; the deletion
                    // depends on it.
                    entity.PrepareForDeletion(item, def);
                    ctx.CustomPropertyInstancesDataProvider().Delete(entity);
                }
            }
        }
    }

    internal class RemoveCustomPropertiesFromItemsActionParams
    {
        /// <summary>
        /// Enumerated twice, once in the workspace command and once for the model update, so a lazy
        /// sequence is evaluated twice.
        /// </summary>
        public IEnumerable<BaseItem> Items { get; private set; }

        public RemoveCustomPropertiesFromItemsActionParams(IEnumerable<BaseItem> items)
        {
            this.Items = items;
        }
    }
}
