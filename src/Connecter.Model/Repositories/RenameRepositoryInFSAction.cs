/*
 * Renames a repository's directory on disk and carries the new path into the workspace catalogue
 * and the in-memory repository tree, all inside one exclusive transaction opened with the Commit
 * option. Validations run first; any failure yields a status and error message without changing
 * anything. Only a Successful status leads to the three rename steps, in the order disk,
 * workspace, tree. If a step throws, IsMissingInFS is recomputed from disk before rethrowing. The
 * result holds the repository, the requested name, the message (unset on success) and the status.
 */
using Connecter.IO;
using sybelio.IO;
using System;
using System.Threading.Tasks;

namespace Connecter.Model.Repositories
{
    internal class RenameRepositoryInFSAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly DirectoryName mNewName;
        private readonly BusinessObjects.Repository mRepository;
        private readonly DirectoryPath mOldPath;
        private readonly DirectoryPath mNewPath;
        private string mErrorMessage;

        public RenameRepositoryInFSAction(
            IFileSystem fileSystem,
            IRepositoriesTree repositoriesTree,
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            RenameRepositoryInFSActionParams prms
            )
        {
            mFileSystem = fileSystem;
            mRepositoriesTree = repositoriesTree;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mNewName = prms.NewName;
            mRepository = prms.Repository;
            mOldPath = mRepository.DirectoryPath;
            // The target is a sibling of the old directory bearing the new name, computed once
            // from the path at construction.
            mNewPath = mOldPath.ChangeName(mNewName);
        }

        public Task<RenameRepositoryInFSResult> ExecuteAsync()
        {
            return mTransactionManager.ExecuteExclusiveTransactionAsync(
                TransactionOptions.Commit,
                async (tx) =>
                {
                    RenameRepositoryInFSStatus status = await PerformValidationsAsync().ConfigureAwait(false);
                    if (status == RenameRepositoryInFSStatus.Successful)
                    {
                        try
                        {
                            RenameRepositoryInFS();
                            await RenameRepositoryInWorkspaceAsync().ConfigureAwait(false);
                            RenameRepository(tx);
                        }
                        catch (Exception)
                        {
                            // For example, if the disk rename succeeded but the workspace command
                            // failed, the repository still holds the old path, which no longer
                            // exists on disk, so it is flagged missing.
                            mRepository.IsMissingInFS = !mFileSystem.DirectoryExists(mRepository.DirectoryPath);
                            throw;
                        }
                    }

                    return new RenameRepositoryInFSResult(mRepository, mNewName, mErrorMessage, status);
                }
                );
        }

        private async Task<RenameRepositoryInFSStatus> PerformValidationsAsync()
        {
            // A root path is reported as a partition and cannot be renamed.
            if (mRepository.DirectoryPath.IsRoot)
            {
                mErrorMessage = "Cannot rename partition";
                return RenameRepositoryInFSStatus.CannotRenamePartition;
            }
            if (mRepository.Name == mNewName)
            {
                mErrorMessage = "This folder already has this name";
                return RenameRepositoryInFSStatus.FolderAlreadyHasThisName;
            }
            // Refuses to rename onto a directory that already exists on disk.
            if (mFileSystem.DirectoryExists(mNewPath))
            {
                mErrorMessage = Connecter.ErrorMessages.FolderWithNameAlreadyExists(mNewName);
                return RenameRepositoryInFSStatus.FolderWithThisNameAlreadyExistsInFS;
            }

            // Catalogued data already recorded under the new path would belong to another
            // repository, so the rename is refused.
            bool hasEntityManagedData = await mWorkspaceServiceProvider.StartWorkspaceQueryAsync<bool>((queryCtx) =>
            {
                return RepositoriesHelper.HasCataloguedDataForRepository(queryCtx, mNewPath);
            }).ConfigureAwait(false);

            if (hasEntityManagedData)
            {
                mErrorMessage = Connecter.ErrorMessages.RenameFailedOtherRepositoryContainsCataloguedItems(mRepository.DirectoryPath, mNewName);
                return RenameRepositoryInFSStatus.CataloguedDataExistsForTheNewFolder;
            }
            return RenameRepositoryInFSStatus.Successful;
        }

        private void RenameRepositoryInFS()
        {
            // RenameDirectory takes the full old path but only the new name, not a full target
            // path.
            mFileSystem.RenameDirectory(mOldPath.FullPath, mNewName.Value);
        }

        private Task RenameRepositoryInWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                (cmdCtx) =>
                {
                    // With SaveChanges, the workspace persists the path change made here.
                    cmdCtx.ChangeRepositoryPath(mOldPath, mNewPath);
                }
                );
        }

        private void RenameRepository(ITransaction tx)
        {
            try
            {
                // A repository already at the new path is removed from the tree; when one is
                // returned, it is flagged as missing on disk.
                ChangeRepositoryPathResult result = mRepositoriesTree.ChangeRepositoryPath(tx, mRepository, mNewPath, ConflictResolucationPolicy.RemoveConflictingRepository);
                if (result.ConflictingRepository != null)
                {
                    ((BusinessObjects.Repository)result.ConflictingRepository).IsMissingInFS = true;
                }
            }
            finally
            {
                // Runs on success too, so after the path change the flag reflects whether the new
                // directory exists.
                mRepository.IsMissingInFS = !mFileSystem.DirectoryExists(mRepository.DirectoryPath);
            }
        }
    }
}
