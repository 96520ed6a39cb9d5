using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Deletes the repository from the file system and the repositories tree
    /// </summary>
    class DeleteRepositoryFromFSAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly Repository mRepository;
        private readonly bool mMoveToRecycleBin;

        public DeleteRepositoryFromFSAction(IFileSystem fileSystem, IRepositoriesTree repositoriesTree, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, DeleteRepostioryFromFSActionParams prms)
        {
			mFileSystem = fileSystem;
            mRepositoriesTree = repositoriesTree;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;

            mMoveToRecycleBin = prms.MoveToRecycleBin;
            mRepository = prms.Repository;
        }

        /// <summary>
        /// Performs the action
        /// </summary>
        public async Task ExecuteAsync()
        {
            // Captured before deletion, because the finished event needs the value the repository
            // had when the operation began.
            var wasUserRoot = mRepository.IsUserRoot;
            // Stays false unless validation and the transactional delete both complete, so
            // listeners can tell a failure from a success.
            var isDeleted = false;

            // Inform clients that delete ops are about to begin
            await SendDeleteStartedEvent().ConfigureAwait(false);
            
            // The finished event is sent in the finally block, so listeners that got the started
            // event always get a matching finished event, even when validation throws.
            try
            {
                PerformValidations();
                await DeleteRepositoryAsync().ConfigureAwait(false);

                isDeleted = true;
            }
            finally
            {
                // Inform clients that deleting has completed. This is most likely 
                // important so that the repository tree will reload.
                SendDeleteFinishedAsync(wasUserRoot, isDeleted);
            }           
        }

        /// <summary>
        /// Does all validations which can be done before deleting.
        /// </summary>
        private void PerformValidations()
        {
            if (mRepository.IsUserRoot)
            {
                throw new InvalidOperationException("Cannot delete root repository from FS");
            }
        }

        /// <summary>
        /// Deletes the repository from filesystem and the repository tree
        /// </summary>
        private async Task DeleteRepositoryAsync()
        {
            // Runs as an exclusive transaction, so the disk, the workspace service and the
            // tree are not changed in parallel.
            await mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                // With the recycle-bin flag set, the folder is moved to the recycle bin instead of
                // being removed permanently.
                mFileSystem.DeleteDirectory(mRepository.DirectoryPath, mMoveToRecycleBin, false);
                await mWorkspaceServiceProvider.DeleteRepositoryAsync(mRepository.DirectoryPath).ConfigureAwait(false);

                // Removes the repository and all its descendants from the tree under the same
                // transaction.
                mRepositoriesTree.RemoveRepositoryAndChildren(tx, mRepository);
                // Set from the actual disk state after deletion, so a folder that survived the
                // delete is not marked as missing.
                mRepository.IsMissingInFS = !mFileSystem.DirectoryExists(mRepository.DirectoryPath);

            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends the delete started event. 
        /// </summary>
        private Task SendDeleteStartedEvent()
        {
            // No need to care for isMissingInFs flag changes on descendants as
            // consumers will reload the repository tree.
            return MessageBus.PublishEventAsync(new DeleteRepositoryStarted(mRepository));
        }

        /// <summary>
        /// Sends the delete finished event. 
        /// </summary>
        private Task SendDeleteFinishedAsync(bool wasUserRoot, bool isSuccessful)
        {
            // No need to care for isMissingInFs flag changes on descendants as
            // consumers will reload the repository tree.
            return MessageBus.PublishEventAsync(new DeleteRepositoryFinished(mRepository, wasUserRoot, isSuccessful));
        }
    }
}
