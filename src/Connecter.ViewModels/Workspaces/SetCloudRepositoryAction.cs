/*
 * Lets the user pick a folder and makes it the cloud repository, reporting the outcome as a
 * canceled, failed or successful result. ExecuteAsync asks for a folder, compares it with the
 * current cloud path and hands a different folder to TrySetCloudRepositoryAsync. That method shows
 * a loading dialog and then takes one of three routes: it relocates an existing cloud repository,
 * marks an already known repository as the cloud one, or adds a new cloud repository. Exceptions
 * from any step reach ExecuteAsync, which logs them, shows them to the user and turns them into a
 * failed result.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Workspaces
{
    internal class SetCloudRepositoryAction
    {
        #region Fields ----------------------------

        private readonly IMessageDialog mMessageDialog;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

        #endregion

        #region Constructors ----------------------

        public SetCloudRepositoryAction(
            IMessageDialog messageDialog,
            IFolderBrowserDialog folderBrowserDialog,
            IRepositoriesManager repositoriesManager,
            ILoadingDialogPresenterService loadingDialogPresenter)
        {
            mMessageDialog = messageDialog;
            mFolderBrowserDialog = folderBrowserDialog;
            mRepositoriesManager = repositoriesManager;
            mLoadingDialogPresenter = loadingDialogPresenter;
        }

        #endregion

        #region Methods ---------------------------

        /// <summary>
        /// Every branch assigns the result, so the default value is never returned. Canceled comes
        /// only from an empty folder choice. Successful comes only when a repository object is
        /// returned. All other outcomes, including exceptions, give Failed.
        /// </summary>
        public async Task<SetCloudFolderActionResult> ExecuteAsync()
        {
            var result = default(SetCloudFolderActionResult);

            try
            {
                var newCloudRepoPath = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder")
                    .ConfigureAwait(false);

                // An empty path is how a dismissed folder browser is recognised here, so it counts
                // as a cancellation rather than a failure.
                if (newCloudRepoPath.IsNullOrEmpty())
                {
                    result = SetCloudFolderActionResult.Canceled();
                }
                else
                {
                    var currentCloudRepoPath = await mRepositoriesManager.GetCloudRepositoryPathAsync()
                        .ConfigureAwait(false);

                    // Picking the folder that is already the cloud folder yields Failed, with no
                    // loading dialog and no message shown.
                    if (newCloudRepoPath == currentCloudRepoPath)
                    {
                        result = SetCloudFolderActionResult.Failed();
                    }
                    else
                    {
                        var cloudRepo = await TrySetCloudRepositoryAsync(currentCloudRepoPath, newCloudRepoPath)
                            .ConfigureAwait(false);

                        // A null repository means the manager reported an unsuccessful operation
                        // without throwing.
                        if (cloudRepo != null)
                        {
                            result = SetCloudFolderActionResult.Successful(cloudRepo);
                        }
                        else
                        {
                            result = SetCloudFolderActionResult.Failed();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception may come from browsing, from the path lookup or from any manager
                // call made inside TrySetCloudRepositoryAsync.
                LogAndNotifyUserOfException(ex);
                result = SetCloudFolderActionResult.Failed();
            }

            return result;
        }

        /// <summary>
        /// The branches are checked in a fixed order. While a cloud path is set, the current cloud
        /// repository is always relocated, even if the new folder is already a known repository.
        /// Any unsuccessful outcome returns null, and exceptions propagate after the finally block
        /// has run.
        /// </summary>
        private async Task<IRepository> TrySetCloudRepositoryAsync(DirectoryPath currentCloudRepoPath, DirectoryPath newCloudRepoPath)
        {
            var cloudRepo = default(IRepository);
            // The dialog is started before the try block, so a failure to show it skips the
            // finally block and there is nothing to stop.
            var loadingDialog = await StartLoadingAsync()
                .ConfigureAwait(false);

            try
            {
                if (!currentCloudRepoPath.IsNullOrEmpty())
                {
                    cloudRepo = await TryRelocateCloudRepositoryAsync(currentCloudRepoPath, newCloudRepoPath)
                        .ConfigureAwait(false);
                }
                else if (mRepositoriesManager.ContainsPath(newCloudRepoPath))
                {
                    cloudRepo = await TryChangeRepositoryStatusToCloudRepositoryAsync(newCloudRepoPath)
                        .ConfigureAwait(false);
                }
                else
                {
                    var result = await AddCloudRepositoryAsync(newCloudRepoPath)
                        .ConfigureAwait(false);

                    if (result.IsSuccessful)
                    {
                        cloudRepo = result.Repository;
                    }
                }
            }
            finally
            {
                // Running this in finally stops the dialog whether the repository operation
                // succeeds, fails or throws.
                loadingDialog.StopLoadingAsync();
            }

            return cloudRepo;
        }

        private Task<ILoadingDialog> StartLoadingAsync()
        {
            return mLoadingDialogPresenter.ShowLoadingDialogWithDelayAsync("Updating cloud folder...", TimeSpan.FromSeconds(1));
        }

        private Task<AddRootRepositoryResult> AddCloudRepositoryAsync(DirectoryPath repoPath)
        {
            return mRepositoriesManager.AddCloudRepositoryAsync(repoPath);
        }

        /// <summary>
        /// The repository already registered at this path is marked as the cloud repository, and
        /// that same object is returned on success.
        /// </summary>
        private async Task<IRepository> TryChangeRepositoryStatusToCloudRepositoryAsync(DirectoryPath repoPath)
        {
            var cloudRepo = await mRepositoriesManager.GetRepositoryAsync(repoPath)
                .ConfigureAwait(false);
        
            var result = await mRepositoriesManager.ChangeStatusToCloudRepositoryAsync(cloudRepo)
                .ConfigureAwait(false);

            if (result.IsSuccessful)
            {
                return cloudRepo;
            }

            return null;
        }

        /// <summary>
        /// The same repository object is returned after a successful move. No new lookup is done at
        /// the new path.
        /// </summary>
        private async Task<IRepository> TryRelocateCloudRepositoryAsync(DirectoryPath currentCloudRepoPath, DirectoryPath newCloudRepoPath)
        {
            var currentCloudRepo = await mRepositoriesManager.GetRepositoryAsync(currentCloudRepoPath)
                .ConfigureAwait(false);

            var result = await mRepositoriesManager.RelocateRepositoryAsync(currentCloudRepo, newCloudRepoPath)
                .ConfigureAwait(false);

            if (result.IsSuccessful)
            {
                return currentCloudRepo;
            }

            return null;
        }

        private void LogAndNotifyUserOfException(Exception ex)
        {
            // The error is logged before the dialog is requested, so it is recorded even if
            // showing the dialog fails.
            Log.Error(ex, "Error while changing clous folder path");
            mMessageDialog.ShowErrorAsync(ex, "Could not update cloud folder.\nSomething went very wrong ...");
        }
        #endregion
    }
}
