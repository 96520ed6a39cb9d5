/*
 * Adds a folder as a root repository in three steps, all inside one committing transaction. It
 * checks that the directory exists on disk. It then runs a workspace command that checks and
 * records the new root. Last, it adds the repository to the in-memory repositories tree, or
 * updates it there. A failure at any step stops the later steps and returns a Failed result with
 * the path and the status of that step. Success returns the repository. The tree is changed only
 * after the workspace command reports success.
 */
using System;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using Connecter.DataAccess;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Each instance serves the one parameter set given to its constructor; ExecuteAsync runs the
    /// action.
    /// </summary>
    internal class AddRootRepositoryAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly IRepositoryFactory mRepositoryFactory;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly AddRootRepositoryActionParams mParams;

        public AddRootRepositoryAction(IFileSystem fileSystem,
                                       IRepositoriesTree repositoriesTree,
                                       IRepositoryFactory repositoryFactory,
                                       ITransactionManager transactionManager,
                                       IWorkspaceServiceProvider workspaceServiceProvider,
                                       AddRootRepositoryActionParams prms)
        {
            mFileSystem = fileSystem;
            mRepositoriesTree = repositoriesTree;
            mRepositoryFactory = repositoryFactory;
            mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            mParams = prms;
        }

        public Task<AddRootRepositoryResult> ExecuteAsync()
        {
            // The transaction is opened exclusive with commit, and its tx is passed down so the
            // tree changes are made inside it.
            return mTransactionManager.ExecuteTransactionAsync(TransationType.Exclusive, TransactionOptions.Commit, async tx =>
            {
                AddRootRepositoryResult addRootRepositoryResult = null;
                // The disk check comes first, so a missing folder fails before any workspace
                // command starts.
                AddRootRepositoryStatus addRootRepositoryExistsStatus = ValidateRepositoryExistsInFS();

                if (addRootRepositoryExistsStatus == AddRootRepositoryStatus.Successful)
                {
                    addRootRepositoryResult = await TryAddRepository(tx).ConfigureAwait(false);
                }
                else
                {
                    addRootRepositoryResult = AddRootRepositoryResult.Failed(mParams.RepositoryPath, addRootRepositoryExistsStatus);
                }

                return addRootRepositoryResult;
            });
        }

        private AddRootRepositoryStatus ValidateRepositoryExistsInFS()
        {
            if (!mFileSystem.DirectoryExists(mParams.RepositoryPath))
            {
                return AddRootRepositoryStatus.RepositoryDoesntExistInFS;
            }

            return AddRootRepositoryStatus.Successful;
        }

        private AddRootRepositoryStatus PerformValidations(IWorkspaceCommandContext cmdCtx)
        {
            // A path that is already a root returns RepositoryAlreadyExists before anything is
            // written.
            if (RepositoriesHelper.RootRepositoryExistsinWorkspace(cmdCtx.AsQueryContext(), mParams.RepositoryPath))
            {
                return AddRootRepositoryStatus.RepositoryAlreadyExists;
            }

            // Only cloud folders are checked here: if any repository attribute carries the
            // CloudFolder key, a second cloud folder is refused.
            if (mParams.IsCloudFolder)
            {
                var exists = cmdCtx.RepositoryAttributesProvider().Exists(a =>
                    a.Attribute == RepositoryAttributeKeys.CloudFolder);
                if (exists)
                {
                    return AddRootRepositoryStatus.OnlyOneCloudFolderCanBeAdded;
                }
            }

            return AddRootRepositoryStatus.Successful;
        }

        private async Task<AddRootRepositoryResult> TryAddRepository(ITransaction tx)
        {
            AddRootRepositoryResult rootRepositoryResult = null;
            // The workspace command saves its changes before the tree is touched, and the tree is
            // updated only if that command succeeds.
            var addRootRepositoryWorkspaceStatus = await TryAddRootRepositoryToWorkspaceAsync().ConfigureAwait(false);

            if (addRootRepositoryWorkspaceStatus == AddRootRepositoryStatus.Successful)
            {
                // A repository the tree already knows is reused; the "as" cast also gives null
                // when that entry is not a Repository, which sends it to the create branch.
                var repo = mRepositoriesTree.TrGetRepository(mParams.RepositoryPath) as Repository; 
                if (repo == null)
                {
                    var loadOptions = RepositoryLoadOptions.None;
                    // The repository is created with no load options and then registered as a new
                    // root within the transaction.
                    repo = mRepositoryFactory.GetOrCreateRootRepository(mParams.RepositoryPath, mParams.IsCloudFolder, loadOptions);
                    mRepositoriesTree.AddNewRootRepository(tx, repo);
                }
                else
                {
                    // For a known repository, the cloud flag is overwritten from the parameters
                    // and the repository is made a user root, passing true.
                    repo.IsCloudFolder = mParams.IsCloudFolder;
                    mRepositoriesTree.ChangeUserRoot(tx, repo, true);
                }

                rootRepositoryResult = AddRootRepositoryResult.Successful(repo);
            }
            else
            {
                rootRepositoryResult = AddRootRepositoryResult.Failed(mParams.RepositoryPath, addRootRepositoryWorkspaceStatus);
            }

            return rootRepositoryResult;
        }

        private Task<AddRootRepositoryStatus> TryAddRootRepositoryToWorkspaceAsync()
        {
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(
                WorkspaceCommandOptions.SaveChanges,
                cmdCtx =>
                {
                    // The checks run inside the command context, so they see the same workspace
                    // state the add will change.
                    AddRootRepositoryStatus status = PerformValidations(cmdCtx);

                    if (status == AddRootRepositoryStatus.Successful)
                    {
                        // The workspace can still report the path as a duplicate here, even after
                        // the earlier check passed.
                        AddRootRepositoryToWorkspaceResult result = cmdCtx.AddRootRepository(mParams.RepositoryPath, mParams.IsCloudFolder);

                        switch (result.Status)
                        {
                            case AddRootRepositoryToWorkspaceStatus.Successful:
                                status = AddRootRepositoryStatus.Successful;
                                break;
                            case AddRootRepositoryToWorkspaceStatus.RepositoryAlreadyExists:
                                status = AddRootRepositoryStatus.RepositoryAlreadyExists;
                                break;
                        }
                    }

                    return status;
                });
        }
    }
}
