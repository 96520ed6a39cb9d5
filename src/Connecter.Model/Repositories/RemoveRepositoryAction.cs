/*
 * Removes a repository and its children inside an exclusive transaction that commits on
 * completion. It publishes a started event, deletes the repository's directory path from the
 * workspace, and then removes the repository and its children from the repositories tree. A
 * finished event always follows, carrying whether the repository had been a user root and whether
 * both steps completed.
 */
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;


namespace Connecter.Model.Repositories
{
    internal class RemoveRepositoryAction
    {
        public RemoveRepositoryAction(IRepositoriesTree repositoriesTree, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RemoveRepositoryActionParams prms)
        {
            this.mRepositoriesTree = repositoriesTree;
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mRepository = prms.Repository;
        }

        public async Task ExecuteAsync()
        {
            await this.mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                // Read before removal, so the finished event reports the user-root state the
                // repository had before it was removed.
                var wasUserRoot = this.mRepository.IsUserRoot;
                bool success = false;

                await this.SendRemoveStartedEvent().ConfigureAwait(false);
                try
                {
                    await this.mWorkspaceServiceProvider.DeleteRepositoryAsync(this.mRepository.DirectoryPath).ConfigureAwait(false);
                    this.mRepositoriesTree.RemoveRepositoryAndChildren(tx, this.mRepository);
                    // Set only after both the workspace delete and the tree removal return; if
                    // either throws, success stays false, the finished event reports failure, and
                    // the exception propagates.
                    success = true;
                }
                finally
                {
                    this.SendRemoveFinishedAsync(wasUserRoot, success);
                }
            });
        }

        private Task SendRemoveStartedEvent()
        {
            return MessageBus.PublishEventAsync(new RemoveRepositoryStarted(this.mRepository));
        }

        private Task SendRemoveFinishedAsync(bool wasUserRoot, bool isSuccessful)
        {
            return MessageBus.PublishEventAsync(new RemoveRepositoryFinished(this.mRepository, wasUserRoot, isSuccessful));
        }

        private readonly IRepositoriesTree mRepositoriesTree;

        private readonly ITransactionManager mTransactionManager;

        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly Repository mRepository;
    }
}
