/*
 * Renames one collection, first in the workspace store and then on the model object, within a
 * concurrent transaction with the Commit option. ExecuteAsync passes the transaction-taking method
 * to the manager. That method awaits the workspace command before calling Rename with the
 * transaction and the new name.
 */
using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;

namespace Connecter.Model.Items.Collections
{
    internal sealed class RenameCollectionAction
    {
        public RenameCollectionAction(ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            RenameCollectionActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            // Rename collection in workspace db
            await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                RenameGroupInWorkspaceAsync).ConfigureAwait(false);
        }

        private Task RenameGroupInWorkspaceAsync() =>
            mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                (ctx) =>
                {
                    // Get current collection
                    var collection = ctx.ItemsCollectionsDataProvider().GetByID(mParams.Collection.ID);
                    // If the collection is not found in the workspace, nothing is written there,
                    // but the model-level rename in the transaction method still runs.
                    if (collection != null)
                    {
                        collection.Name = mParams.NewName;
                    }
                });

        /// <summary>
        /// Because the workspace command is awaited first, an exception there leaves the model
        /// object's name unchanged.
        /// </summary>
        private async Task RenameGroupInWorkspaceAsync(ITransaction tx)
        {
            // Rename collection in workspace first..
            await RenameGroupInWorkspaceAsync().ConfigureAwait(false);

            // .. then rename it at model level
            mParams.Collection.Rename(tx, mParams.NewName);
        }

        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RenameCollectionActionParams mParams;
    }

    internal sealed class RenameCollectionActionParams
    {
        public ItemsCollection Collection { get; private set; }
        /// <summary>
        /// Stored as given; no null or empty check is made here.
        /// </summary>
        public string NewName { get; private set; }

        public RenameCollectionActionParams(ItemsCollection collection, string newName)
        {
            Collection = collection;
            NewName = newName;
        }
    }
}
