/*
 * Renames a collection group both in the saved workspace data and on the in-memory business
 * object. ExecuteAsync runs inside a concurrent transaction that commits at the end. Within it, a
 * workspace command that saves changes first writes the new name to the group entity found by ID.
 * Only after that command completes is Rename called on the Group object with the same name.
 */
using System.Threading.Tasks;
using Connecter.DataAccess;

namespace Connecter.Model.Items.Collections
{
    internal class RenameItemCollectionGroupAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly RenameItemCollectionGroupActionParams mParams;

        public RenameItemCollectionGroupAction(ITransactionManager transactionManager,
                                               IWorkspaceServiceProvider workspaceServiceProvider,
                                               RenameItemCollectionGroupActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public async Task ExecuteAsync()
        {
            await mTransactionManager.ExecuteConcurrentTransactionAsync(TransactionOptions.Commit,
                                                                        async tx =>
                                                                        {
                                                                            // The workspace save is awaited before the in-memory
                                                                            // rename. If it fails, Rename is never called.
                                                                            await RenameGroupInWorkspaceAsync().ConfigureAwait(false);

                                                                            // This runs even when the workspace lookup found no
                                                                            // group, so the Group object can be renamed with no
                                                                            // saved entity changed.
                                                                            mParams.Group.Rename(tx, mParams.NewName);
                                                                        }).ConfigureAwait(false);
        }

        private Task RenameGroupInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                                                                        ctx =>
                                                                        {
                                                                            var group = ctx.ItemsCollectionGroupsDataProvider().GetByID(mParams.Group.ID);
                                                                            // A missing entity ends the command without changes
                                                                            // rather than throwing.
                                                                            if (group == null)
                                                                                return;

                                                                            // The name is assigned as given; nothing here checks
                                                                            // it for null or empty.
                                                                            group.Name = mParams.NewName;
                                                                        });
        }
    }
}
