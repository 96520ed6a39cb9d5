/*
 * Marks a repository as the cloud folder in two stages inside one exclusive transaction that
 * commits. A workspace command first checks whether a cloud-folder attribute already exists and,
 * if not, writes one and saves. Only on success is the repository object's own flag then changed
 * through the transaction. The caller gets the outcome status, together with the repository from
 * the parameters, either way.
 */
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    internal class ChangeStatusToCloudRepositoryAction
    {
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly ChangeStatusToCloudRepositoryActionParams mParams;

        public ChangeStatusToCloudRepositoryAction(ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, ChangeStatusToCloudRepositoryActionParams prms)
        {
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public Task<ChangeStatusToCloudRepositoryResult> ExecuteAsync()
        {
            // The workspace write is awaited before the in-memory change, so the object is never
            // flagged when the attribute check fails.
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                ChangeStatusToCloudRepositoryStatus changeStatus = await TryChangeRepositoryStatusInWorkspaceAsync().ConfigureAwait(false);

                if (changeStatus == ChangeStatusToCloudRepositoryStatus.Successful)
                {
                    // Skipped on CloudRepositoryAlreadyExists, so the in-memory flag is set only
                    // when the attribute was newly written.
                    mParams.Repository.ChangeIsCloudFolder(tx, true);
                }

                // Returned whatever the status, so callers can report that the workspace already
                // has a cloud folder.
                return new ChangeStatusToCloudRepositoryResult(mParams.Repository, changeStatus);
            });
        }

        private ChangeStatusToCloudRepositoryStatus PerformValidationsAsync(Connecter.DataAccess.IWorkspaceCommandContext ctx)
        {
            // The predicate matches on the key alone, not on mParams.Repository, so an existing
            // cloud-folder attribute on any entry the provider exposes blocks the change.
            bool isRepositoryCloudAlready = ctx.RepositoryAttributesProvider().Exists(e => e.Attribute == RepositoryAttributeKeys.CloudFolder);

            if (!isRepositoryCloudAlready)
            {
                return ChangeStatusToCloudRepositoryStatus.Successful;
            }

            return ChangeStatusToCloudRepositoryStatus.CloudRepositoryAlreadyExists;
        }

        private Task<ChangeStatusToCloudRepositoryStatus> TryChangeRepositoryStatusInWorkspaceAsync()
        {
            // Check and write run in the same command context, so the attribute is added only
            // after the Exists test in that context found none.
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, ctx =>
                {
                    ChangeStatusToCloudRepositoryStatus changeStatus = this.PerformValidationsAsync(ctx);

                    if (changeStatus == ChangeStatusToCloudRepositoryStatus.Successful)
                    {
                        ctx.RepositoryAttributesProvider().AddOrUpdateAttribute(mParams.Repository, RepositoryAttributeKeys.CloudFolder, bool.TrueString);
                    }

                    return changeStatus;
                });
        }
    }
}
