/*
 * Handles a repository folder that now sits at a new path on disk by updating the workspace
 * catalogue and the repository tree inside one exclusive transaction. ExecuteAsync takes one of
 * two routes. If the stored path and the new path compare equal, it only renames. If the old
 * folder is gone and the new one exists, it moves the path in the workspace, then in the tree,
 * then resyncs children. A workspace conflict is passed back through mHasConflictsInWorkspace and
 * leads to resyncing both repositories instead of moving.
 */
using System;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.Repositories
{
    internal class HandleRepositoryFullPathChangedInFSAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IRepositoriesTree mRepositoriesTree;
        private readonly ITransactionManager mTransactionManager;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly IRepositoryFileSystemStateSynchronizer mSynchronizer;
        private readonly Repository mRepository;
        private readonly DirectoryPath mNewPath;
        /// <summary>
        /// Set only inside the ChangeRepositoryPathInWorkspaceAsync callback and read by
        /// ExecuteAsync after that call has been awaited.
        /// </summary>
        private bool mHasConflictsInWorkspace;

        public HandleRepositoryFullPathChangedInFSAction(IFileSystem fileSystem, IRepositoriesTree repositoriesTree, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, IRepositoryFileSystemStateSynchronizer synchronizer, HandleRepositoryFullPathChangedInFSActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mRepositoriesTree = repositoriesTree;
            this.mSynchronizer = synchronizer;
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mRepository = prms.Repository;
            this.mNewPath = prms.NewPath;
        }

        public async Task ExecuteAsync()
        {
            await this.mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                // When the paths compare equal, nothing moves and only the repository name is
                // refreshed from the new path's Name.
                if (this.HasCaseChangedOnly())
                {
                    this.mRepository.ChangeName(tx, this.mNewPath.Name);
                }
                else if (this.OldPathExitsInFS() == false && this.NewPathExistsInFS())
                {
                    // Reached only when the old folder is gone and the new one exists; if the old
                    // folder still exists, && short-circuits, NewPathExistsInFS is never called,
                    // and nothing changes.
                    await this.ChangeRepositoryPathInWorkspaceAsync().ConfigureAwait(false);

                    // The workspace step must run first because it is what sets the conflict flag;
                    // on a conflict the tree path is left as it was.
                    if (this.mHasConflictsInWorkspace)
                    {
                        this.SyncConflictingRepositoriesWithFS();
                        return;
                    }

                    this.ChangeRepositoryPath(tx);
                }
            });
        }

        private bool HasCaseChangedOnly()
        {
            // Equality here is DirectoryPath's == operator, so what counts as the same path is
            // decided by that type.
            return this.mRepository.DirectoryPath == this.mNewPath;
        }

        private bool OldPathExitsInFS()
        {
            var res = this.mFileSystem.DirectoryExists(this.mRepository.DirectoryPath);

            if (res)
            {
                Log.Error("Cannot rename {0}. This folder exists in the fs", this.mRepository.DirectoryPath);
            }

            return res;
        }

        private bool NewPathExistsInFS()
        {
            var res = this.mFileSystem.DirectoryExists(this.mNewPath);

            if (!res)
            {
                Log.Error("Cannot change {0} to {1}. Folder {1} doesnt exist in the fs", this.mRepository.DirectoryPath, this.mNewPath);
            }

            return res;
        }

        private Task ChangeRepositoryPathInWorkspaceAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                IWorkspaceQueryContext queryCtx = cmdCtx.AsQueryContext();

                // Outcomes by catalogued data at (old, new): (yes, yes) and (no, yes) are
                // conflicts; (yes, no) and (no, no) move the path in the workspace.
                var newPathHasData = RepositoriesHelper.HasCataloguedDataForRepository(queryCtx, this.mNewPath);
                var repoHasData = RepositoriesHelper.HasCataloguedDataForRepository(queryCtx, this.mRepository.DirectoryPath);

                if (repoHasData && newPathHasData)
                {
                    Log.Error("Cannot change path {0} to {1}. Both folders are catalogued", this.mRepository.DirectoryPath, this.mNewPath);
                    this.mHasConflictsInWorkspace = true;
                }
                else if (!repoHasData && newPathHasData)
                {
                    Log.Error("Cannot change path {0} to {1}. {1} is catalogued", this.mRepository.DirectoryPath, this.mNewPath);
                    this.mHasConflictsInWorkspace = true;
                }
                else
                {
                    cmdCtx.ChangeRepositoryPath(this.mRepository.DirectoryPath, this.mNewPath);
                }
            });
        }

        private void SyncConflictingRepositoriesWithFS()
        {
            // If the tree holds nothing at the new path, or holds something that is not a
            // Repository, repo is null and only the old repository is synced.
            var repo = this.mRepositoriesTree.TrGetRepository(this.mNewPath) as Repository;

            if (repo != null)
            {
                // Each sync has its own try, so a failure on one repository is logged and the
                // other is still synced.
                try
                {
                    this.mSynchronizer.SynchRepositoryWithFS(repo, RepositorySyncOptions.UpdateFirstLevelChildrenOnly);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error while updating repository {0}", repo);
                }
            }

            try
            {
                this.mSynchronizer.SynchRepositoryWithFS(this.mRepository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while updating repository {0}", this.mRepository);
            }
        }

        private void ChangeRepositoryPath(ITransaction tx)
        {
            // The tree performs the move, and any repository it reports as conflicting under this
            // policy comes back in moveResult.
            ChangeRepositoryPathResult moveResult = this.mRepositoriesTree.ChangeRepositoryPath(tx, this.mRepository, this.mNewPath, ConflictResolucationPolicy.RemoveConflictingRepository);

            // That conflicting repository's IsMissingInFS is set from whether its own directory
            // still exists on disk.
            if (moveResult.ConflictingRepository != null)
            {
                ((Repository)moveResult.ConflictingRepository).IsMissingInFS = !this.mFileSystem.DirectoryExists(moveResult.ConflictingRepository.DirectoryPath);
            }

            // Sync errors are logged and not rethrown, so they do not escape the transaction
            // callback in ExecuteAsync.
            try
            {
                this.mSynchronizer.SynchRepositoryWithFS(this.mRepository, RepositorySyncOptions.UpdateFirstLevelChildrenOnly);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while updating repository {0}", this.mRepository.DirectoryPath);
            }
        }
    }
}
