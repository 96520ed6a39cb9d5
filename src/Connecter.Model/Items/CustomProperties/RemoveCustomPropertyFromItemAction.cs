namespace Connecter.Model.Items.CustomProperties
{
    using System;
    using System.Threading.Tasks;
    using Connecter.DataAccess;
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Removes one custom property instance from one item, stored record first, then the in-memory
    /// item, within a concurrent transaction.
    /// </summary>
    internal class RemoveCustomPropertyFromItemAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RemoveCustomPropertyFromItemActionParams mParams;

        public RemoveCustomPropertyFromItemAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RemoveCustomPropertyFromItemActionParams prms)
        {
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                // We should update the Workspace first, because otherwise the ItemRemoved event on the BaseItem
                // will not be fired: the order is important, because the CustomPropertyValue uses the property instance
                // definition id and this one needs to exist when the CustomPropertyInstance is removed. Otherwise 
                // the CustomPropertyValue will fail as it will miss the definition. 
                await this.RemovePropertyFromItemInWorkspaceAsync().ConfigureAwait(false);

                // Runs only after the workspace command has completed, so the definition is still
                // attached when the stored record is deleted.
                this.mParams.Item.RemoveCustomProperty(tx, this.mParams.PropertyInstance);
            });
        }

        private Task RemovePropertyFromItemInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, (ctx) =>
            {
                // Looked up by the in-memory instance's ID; if no stored record exists, nothing is
                // deleted but the in-memory removal still happens.
                var pi = ctx.CustomPropertyInstancesDataProvider().GetByID(this.mParams.PropertyInstance.ID);

                if (pi != null)
                {
                    // The definition is taken from the in-memory instance, which is still intact
                    // at this point.
                    pi.PrepareForDeletion(this.mParams.Item, this.mParams.PropertyInstance.Definition);
                    ctx.CustomPropertyInstancesDataProvider().Delete(pi);
                }
            });
        }
    }

    internal class RemoveCustomPropertyFromItemActionParams
    {
        public BaseItem Item { get; private set; }
        public ICustomPropertyInstance PropertyInstance { get; private set; }

        public RemoveCustomPropertyFromItemActionParams(BaseItem item, ICustomPropertyInstance propertyInstance)
        {
            this.Item = item;
            this.PropertyInstance = propertyInstance;
        }
    }
}
