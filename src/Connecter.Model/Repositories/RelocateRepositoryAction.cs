/*
 * Moves a stored repository to a new directory inside one exclusive transaction that commits on
 * completion. It first checks that the new directory exists on disk and is not under any workspace
 * root. It then changes the path in the workspace, saving changes, and afterwards in the
 * repositories tree. mIsRootInWorkspace is written by the workspace step and read by the tree
 * step, so that order must hold. A failed check returns a Failed result instead of throwing, and
 * IsMissingInFS is refreshed from disk after the tree update or any failure.
 */
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Repositories;
using sybelio.IO;


namespace Connecter.Model.Repositories
{
    internal class RelocateRepositoryAction
    {
        public RelocateRepositoryAction(IFileSystem fileSystem, IRepositoriesTree repositoriesTree, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, RelocateRepositoryActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mRepositoriesTree = repositoriesTree;
            this.mTransactionManager = transactionManager;
            this.mWorkspaceServiceProvider = workspaceServiceProvider;
            this.mParams = prms;
            // Captured at construction, before any relocation step runs, so a Successful result
            // can still report where the repository was.
            this.mOldRepositoryPath = this.mParams.Repository.DirectoryPath;
        }


        public Task<RelocateRepositoryResult> ExecuteAsync()
        {
            // A failed validation produces a Failed result carrying its status rather than an
            // exception, so only errors raised during relocation escape the transaction delegate.
            return this.mTransactionManager.ExecuteExclusiveTransactionAsync(TransactionOptions.Commit, async tx =>
            {
                var status = await this.PerformValidationsAsync().ConfigureAwait(false);
                RelocateRepositoryResult result = null;
                if (status == RelocateRepositoryStatus.Successful)
                {
                    result = await this.RelocateRepositoryAsync(tx).ConfigureAwait(false);
                }
                else
                {
                    result = RelocateRepositoryResult.Failed(this.mParams.Repository, this.mParams.NewRepositoryPath, status);
                }

                return result;
            });
        }

        private async Task<RelocateRepositoryStatus> PerformValidationsAsync()
        {
            // Checked first, so a missing target directory is reported as
            // RepositoryDoesntExistInFS without querying the workspace.
            if (!this.mFileSystem.DirectoryExists(this.mParams.NewRepositoryPath))
            {
                return RelocateRepositoryStatus.RepositoryDoesntExistInFS;
            }

            return await this.VerifyNewPathInNotContainedAsync().ConfigureAwait(false);
        }

        private Task<RelocateRepositoryStatus> VerifyNewPathInNotContainedAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceQueryAsync(cmdCtx =>
            {

                // A plain prefix match on encoded full paths: a new path C:\Work\Repo is rejected
                // when any root's full path is C:\Work, because the new path starts with it.
                var containedInWorkspace = cmdCtx.RootRepositoriesProvider().Exists(r => this.mParams.NewRepositoryPath.FullPathEnc.StartsWith(r.FullPathEnc));
                if (containedInWorkspace)
                {
                    return RelocateRepositoryStatus.NewRepositoryPathIsAlreadyContained;
                }

                return RelocateRepositoryStatus.Successful;
            });
        }

        private async Task<RelocateRepositoryResult> RelocateRepositoryAsync(ITransaction tx)
        {
            RelocateRepositoryResult result = null;
            try
            {
                await this.RelocateRepositoryInWorkspaceAsync().ConfigureAwait(false);
                this.ChangeRepositoryPath(tx);

                result = RelocateRepositoryResult.Successful(this.mParams.Repository, this.mOldRepositoryPath, this.mParams.NewRepositoryPath);
            }
            catch (System.Exception)
            {
                // Refreshes the missing flag from disk for whatever DirectoryPath holds now, then
                // rethrows so the failure still propagates out of the transaction delegate.
                this.mParams.Repository.IsMissingInFS = !this.mFileSystem.DirectoryExists(this.mParams.Repository.DirectoryPath);
                throw;
            }

            return result;
        }

        private Task RelocateRepositoryInWorkspaceAsync()
        {
            return this.mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                this.RelocateRepositoryInWorkspace(cmdCtx);
            });
        }

        private void RelocateRepositoryInWorkspace(IWorkspaceCommandContext cmdCtx)
        {
            var path = this.mParams.Repository.DirectoryPath;

            // Must be read before the path change below, which alters which path the root lookup
            // would find.
            this.mIsRootInWorkspace = cmdCtx.RootRepositoriesProvider().ExistsWithPath(path);

            cmdCtx.ChangeRepositoryPath(path, this.mParams.NewRepositoryPath);

            // The flag stays false only when the old path was not a root and adding the new path
            // as a root succeeded; otherwise it ends true.
            if (!this.mIsRootInWorkspace)
            {
                var result = cmdCtx.AddRootRepository(this.mParams.NewRepositoryPath, this.mParams.Repository.IsCloudFolder);
                if (result.Status != AddRootRepositoryToWorkspaceStatus.Successful)
                {
                    this.mIsRootInWorkspace = true;
                }
            }
        }

        private void ChangeRepositoryPath(ITransaction tx)
        {
            try
            {
                var result = this.mRepositoriesTree.ChangeRepositoryPath(tx, this.mParams.Repository, this.mParams.NewRepositoryPath, ConflictResolucationPolicy.RemoveConflictingRepository);
                // Brings IsUserRoot in line with the flag from the workspace step, writing to the
                // tree only when the two differ.
                if (this.mParams.Repository.IsUserRoot != this.mIsRootInWorkspace)
                {
                    this.mRepositoriesTree.ChangeUserRoot(tx, this.mParams.Repository, this.mIsRootInWorkspace);
                }

                // RemoveConflictingRepository can hand back a displaced repository; it is marked
                // missing on disk.
                if (result.ConflictingRepository != null)
                {
                    ((Repository) result.ConflictingRepository).IsMissingInFS = true;
                }
            }
            finally
            {
                // Runs on success and on failure, so the flag reflects the directory currently
                // held in DirectoryPath.
                this.mParams.Repository.IsMissingInFS = !this.mFileSystem.DirectoryExists(this.mParams.Repository.DirectoryPath);
            }
        }

        private readonly DirectoryPath mOldRepositoryPath;

        private bool mIsRootInWorkspace;


        private readonly IFileSystem mFileSystem;

        private readonly IRepositoriesTree mRepositoriesTree;

        private readonly ITransactionManager mTransactionManager;

        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly RelocateRepositoryActionParams mParams;
    }
}
