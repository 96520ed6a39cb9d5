/*
 * Points a repository whose folder is missing at a new folder. Execute asks for a folder and stops
 * silently if none is returned, then checks with the repositories manager that the path is
 * supported. It shows a loading dialog and fetches path info: a path missing on disk is rejected,
 * a path already contained in a repository leads to a Merge / Go to folder / Cancel question, and
 * any other path relocates the repository. Validation failures appear as error dialogs, and any
 * exception ends in a single error dialog.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;

using sybelio.IO;

namespace Connecter.ViewModels
{
	internal class RelocateMissingRepositoryAction
	{
	    private readonly IFileSystem mFileSystem;
		private readonly IMessageDialog mMessageDialog;
		private readonly IMessageMediator mMessageMediator;
		private readonly IRepositoriesManager mRepositoriesManager;
	    private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;

		/// <summary>
		/// The repository being relocated, taken from the parameters object.
		/// </summary>
		private readonly IRepository mRepository;

		public RelocateMissingRepositoryAction(
            IFileSystem fileSystem, IMessageDialog messageDialog, IMessageMediator messageMediator, 
            IRepositoriesManager repositoriesManager, IFolderBrowserDialog folderBrowserDialog, 
            ILoadingDialogPresenterService loadingDialogPresenter, RelocateMissingRepositoryActionParams prms)
        {
            mFileSystem = fileSystem;
		    mMessageDialog = messageDialog;
		    mMessageMediator = messageMediator;
		    mRepositoriesManager = repositoriesManager;
		    mFolderBrowserDialog = folderBrowserDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;

            mRepository = prms.Repository;
		}

        /// <summary>
        /// Because this is async void, exceptions cannot reach the caller; the outer catch reports
        /// them instead.
        /// </summary>
        public async void Execute()
        {
            try
            {
                DirectoryPath newRepositoryPath = await AskUserForFolderAsync();

                // A cancelled or empty choice ends the action with no message.
                if (newRepositoryPath.IsNotNullOrEmpty() == false)
                    return;

                if (VerifyPathIsSupported(newRepositoryPath) == false) 
                    return;

                //NOTE : we're ok for this directory location
                //let's do the work :

                ILoadingDialog loading = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Relocating folder...", false);
                // The inner try/finally stops the loading dialog on every path out, including the
                // early return for a missing folder and any exception.
                try
                {
                    PathInfo targetPathInfo = await mRepositoriesManager.GetPathInfoAsync(newRepositoryPath);

                    if (VerifyPathExistsInFS(targetPathInfo) == false)
                        return;

                    //NOTE : if this path is already contained in another repository, we have to confirm the user?
                    if (targetPathInfo.IsContained == true)
                    {
                        // The root flag only changes the wording of the question.
                        await PathAlreadyContainedAsync(newRepositoryPath, targetPathInfo.IsRootRepository);
                    }
                    else
                    {
                        await mRepositoriesManager.RelocateRepositoryAsync(mRepository, newRepositoryPath);
                    }
                }
                finally
                {
                    // The task returned by StopLoadingAsync is not awaited.
                    loading.StopLoadingAsync();
                }
            }
            catch (Exception e)
            {
                // Catches failures from every step, including exceptions that pass through the
                // inner finally after the loading dialog is stopped.
                mMessageDialog.ShowError(e, "Could not locate folder.\nSomething went very wrong ...");
            }
        }

        private Task<DirectoryPath> AskUserForFolderAsync()
	    {
            return mFolderBrowserDialog.BrowseForFolderAsync("Select folder’s new location");
	    }

        /// <summary>
        /// The manager checks the new path (IRepositoriesManager.IsPathSupported takes the path
        /// only).
        /// </summary>
        private bool VerifyPathIsSupported(DirectoryPath newRepositoryPath)
        {
            // The manager receives the full path string rather than the DirectoryPath.
            if (mRepositoriesManager.IsPathSupported(newRepositoryPath.FullPath) == false)
            {
                mMessageDialog.ShowError("This folder is not supported", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Existence on disk is read from the PathInfo fetched after the supported-path check.
        /// </summary>
        private bool VerifyPathExistsInFS(PathInfo targetPathInfo)
        {
            if (targetPathInfo.ExistsInFS == false)
            {
                mMessageDialog.ShowError("This folder doesn't exist", "OK");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a three-button question: Cancel stops, Go to folder (No) selects the existing
        /// folder, and Merge folder (Yes) falls through to the merge.
        /// </summary>
        private async Task PathAlreadyContainedAsync(DirectoryPath newRepositoryPath, bool isRoot)
        {
            string msg = isRoot ? "This folder is already added to Connecter as a Root folder" : "This folder is already added to Connecter";
            MessageDialogResult result = mMessageDialog.ShowQuestion(msg, "Merge folder", "Go to folder", true, "Cancel");
            {
                if (result == MessageDialogResult.Cancel)
                {
                    //user cancel
                    return;
                }

                if (result == MessageDialogResult.No)
                {
                    // Selects the existing folder in the tree and leaves the missing repository
                    // unchanged.
                    mMessageMediator.SendMessage(new ExpandAndSelectFolderMessage(newRepositoryPath, true));
                    return;
                }
            }

            //user wants to merge : result == MessageDialogResult.Yes
            //target folder is still contained by another repository
            await mRepositoriesManager.MergeRepositoriesAsync(mRepository, newRepositoryPath);
        }
    }
}
