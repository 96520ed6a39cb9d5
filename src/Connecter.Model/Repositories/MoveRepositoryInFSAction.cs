/*
 * Moves a repository's directory to a new parent folder on disk, then updates the workspace and
 * the repositories tree to the new path, all inside one exclusive transaction. ExecuteAsync
 * publishes a started event, runs validation and, only if it passes, the move, and publishes a
 * finished event from a finally block. Validation stops at the first failing check, going from
 * local checks to a workspace query. After a failed move or a tree change, the repository's
 * IsMissingInFS flag is recomputed from whether its directory still exists.
 */
using System;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.DataAccess;
using sybelio.IO;

namespace Connecter.Model.Repositories
{
    internal class MoveRepositoryInFSAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly Repository mRepository;
        private readonly DirectoryPath mNewRepositoryPath;

        public MoveRepositoryInFSAction(IFileSystem fileSystem,
            IRepositoriesTree repositoriesTree,
            ITransactionManager transactionManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            MoveRepositoryInFSActionParams prms)
        {
            mFileSystem = fileSystem;
            mRepositoriesTree = repositoriesTree;
            mTransactionManager = transactionManager;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mRepository = prms.Repository;
            // The destination is the new parent joined with the repository's own name, so moving
            // repository Docs under parent P targets P/Docs.
            mNewRepositoryPath = prms.NewParentRepositoryPath.GetChildDirectoryPath(prms.Repository.Name);
        }

        public Task<MoveRepositoryInFsResult> ExecuteAsync()
        {
            // The whole move, including both events, runs inside one exclusive transaction opened
            // with the Commit option.
            return mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                MoveRepositoryInFsResult result = null;
                var isSuccessful = false;

                // Published before the try, so if this publish throws, no finished event is sent.
                await SendMoveStartedAsync().ConfigureAwait(false);

                try
                {
                    result = await MoveRepositoryAsync(tx).ConfigureAwait(false);
                    // Set whenever MoveRepositoryAsync returns, including when it returns a Failed
                    // result from validation; only an exception leaves it false.
                    isSuccessful = true;
                }
                finally
                {
                    SendMoveFinished(isSuccessful);
                }

                return result;
            });
        }

        private async Task<MoveRepositoryInFsStatus> PerformValidationsAsync()
        {
            if (mRepository.IsUserRoot)
            {
                return MoveRepositoryInFsStatus.CannotMoveRootRepository;
            }

            // A destination inside the source directory is refused before anything on disk is
            // touched.
            if (mNewRepositoryPath.IsSubdirectoryOf(mRepository.DirectoryPath))
            {
                return MoveRepositoryInFsStatus.DestinationRepositoryIsSubfolderOfSourceRepository;
            }

            var directoryExists = mFileSystem.DirectoryExists(mNewRepositoryPath);
            if (directoryExists)
            {
                return MoveRepositoryInFsStatus.FolderWithSameNameAlreadyExists;
            }

            // The remaining checks need workspace data, so they run as a workspace query only
            // after the local checks pass.
            return await mWorkspaceServiceProvider.StartWorkspaceQueryAsync<MoveRepositoryInFsStatus>(ValidateRepositoryPathInWorkspace).ConfigureAwait(false);
        }

        private async Task<MoveRepositoryInFsResult> MoveRepositoryAsync(ITransaction tx)
        {
            MoveRepositoryInFsResult finalResult = null;
            var validateResult = await PerformValidationsAsync().ConfigureAwait(false);

            // Captured before the move so that both the Successful and the Failed result report
            // the original location.
            var oldRepositoryPath = mRepository.DirectoryPath;
            if (validateResult == MoveRepositoryInFsStatus.Successful)
            {
                try
                {
                    // Disk first, then workspace, then the tree within the transaction; a throw at
                    // any step skips the later ones.
                    MoveDirectoryInFS();
                    await ChangeRepositoryPathInWorkspaceAsync().ConfigureAwait(false);
                    ChangeRepositoryPath(tx);
                    finalResult = MoveRepositoryInFsResult.Successful(oldRepositoryPath, mNewRepositoryPath);
                }
                catch (Exception)
                {
                    // After a partial move, records whether a directory is still present at the
                    // repository's current DirectoryPath, then rethrows.
                    mRepository.IsMissingInFS = !mFileSystem.DirectoryExists(mRepository.DirectoryPath);
                    throw;
                }
            }
            else
            {
                finalResult = MoveRepositoryInFsResult.Failed(oldRepositoryPath, mNewRepositoryPath, validateResult);
            }
            return finalResult;
        }

        private void MoveDirectoryInFS()
        {
            mFileSystem.MoveDirectory(mRepository.DirectoryPath, mNewRepositoryPath, false);
        }

        private Task ChangeRepositoryPathInWorkspaceAsync() => mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
        {
            cmdCtx.ChangeRepositoryPath(mRepository.DirectoryPath, mNewRepositoryPath);
        });

        private void ChangeRepositoryPath(ITransaction tx)
        {
            try
            {
                var changePathResult = mRepositoriesTree.ChangeRepositoryPath(tx,
                    mRepository,
                    mNewRepositoryPath,
                    ConflictResolucationPolicy.RemoveConflictingRepository); // By default prevails the repository just moved but the mark is var in case the client want to change that

                // The policy removes a repository that already occupied the new path; that
                // repository is flagged missing on disk, and the cast requires it to be a
                // Repository.
                if (changePathResult.ConflictingRepository != null)
                {
                    ((Repository)changePathResult.ConflictingRepository).IsMissingInFS = true;
                }
            }
            finally
            {
                // Runs even if the tree update throws, so the flag matches the disk state whatever
                // the outcome.
                mRepository.IsMissingInFS = !mFileSystem.DirectoryExists(mRepository.DirectoryPath);
            }
        }

        private Task SendMoveStartedAsync()
        {
            return MessageBus.PublishEventAsync(new MoveRepositoryStarted(mRepository));
        }

        private void SendMoveFinished(bool isSuccessful)
        {
            MessageBus.PublishEventAsync(new MoveRepositoryFinished(mRepository, isSuccessful));
        }

        private MoveRepositoryInFsStatus ValidateRepositoryPathInWorkspace(IWorkspaceQueryContext queryCtx)
        {
            var validRootPath = queryCtx.GetDataProvider<IReadOnlyRootRepositoriesDataProvider>()
                .Exists(r => mNewRepositoryPath.Parent.FullPathEnc.StartsWith(r.FullPathEnc));

            if (validRootPath == false)
            {
                return MoveRepositoryInFsStatus.RepositoryPathIsNotContained;
            }

            // Refuses a destination for which the items provider reports items belonging to a
            // repository at that path.
            var hasTemplateItemsInNewPath = queryCtx.GetDataProvider<IReadOnlyItemsDataProvider>().HasItemsFromRepository(mNewRepositoryPath, true);
            if (hasTemplateItemsInNewPath)
            {
                return MoveRepositoryInFsStatus.NewRepositoryContainsCtaloguedItems;
            }

            return MoveRepositoryInFsStatus.Successful;
        }
    }
}
