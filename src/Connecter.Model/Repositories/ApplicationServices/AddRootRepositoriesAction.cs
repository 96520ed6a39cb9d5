/*
 * Adds each requested path as a root repository, one at a time, and turns failures into log
 * entries and dialogs without stopping the loop. Each add is awaited before the next one starts. A
 * failed result reporting that the repository already exists offers to jump to it, which is done
 * by sending an expand-and-select message through the mediator. Any other failed result, or any
 * thrown exception, shows a generic error.
 */
using System.Threading.Tasks;
using Connecter.Messaging;
using Connecter.Services;
using System.Collections.Generic;
using Connecter.IO;
using Connecter.UI;

namespace Connecter.Model.Repositories.ApplicationServices
{
    internal class AddRootRepositoriesAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IRepositoriesManager mRepositoriesManager;
        private readonly AddRootRepositoriesActionParams mParams;

        public AddRootRepositoriesAction(IMessageDialog messageDialog, IMessageMediator messageMediator, IRepositoriesManager repositoriesManager, AddRootRepositoriesActionParams prms)
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mRepositoriesManager = repositoriesManager;
            mParams = prms;
        }

        /// <summary>
        /// Paths are handled in enumeration order. A failure on one path, whether reported in the
        /// result or thrown, is handled in place, so the remaining paths are still attempted.
        /// </summary>
        public async Task ExecuteAsync()
        {
            foreach (var repoPath in mParams.RepositoryPaths)
            {
                try
                {
                    var res = await mRepositoriesManager.AddRootRepositoryAsync(repoPath);
                    if (!res.HasFailed)
                    {
                        continue;
                    }

                    ProcessError(res);
                }
                catch (System.Exception x)
                {
                    ProcessError(x);
                }
            }
        }

        /// <summary>
        /// Called only for results whose HasFailed is true. The log write is queued on the thread
        /// pool, while the question dialog is shown on the calling thread.
        /// </summary>
        private void ProcessError(AddRootRepositoryResult result)
        {
            Task.Run(() => sybelio.Diagnostics.Log.Error("Error while trying to add new repository {0}", result));
            if (AddRootRepositoryStatus.RepositoryAlreadyExists == result.Status)
            {
                var hintDialogResult = mMessageDialog.ShowQuestion(
                    "Folder is already added",
                    "Go to folder",
                    "OK",
                    false,
                    "Cancel");

                // Only a Yes answer navigates to the existing folder; any other answer just closes
                // the hint.
                if (hintDialogResult == MessageDialogResult.Yes)
                {
                    this.ExpandAndSelectFolder(result.RepositoryPath);
                }
            }
            else
            {
                mMessageDialog.ShowErrorAsync("Could not add new folder.\nSomething went very wrong ...");
            }
        }

        private void ProcessError(System.Exception x)
        {
            Task.Run(() => sybelio.Diagnostics.Log.Error(x, "exception while trying to add new repository"));
            mMessageDialog.ShowErrorAsync(x, "Could not add new folder.\nSomething went very wrong ...");
        }

        /// <summary>
        /// The message is handed to the mediator with the existing repository's path, and the send
        /// is not awaited.
        /// </summary>
        private void ExpandAndSelectFolder(DirectoryPath repoPath)
        {
            mMessageMediator.SendMessageAsync(new Connecter.UI.ExpandAndSelectFolderMessage(repoPath, true));
        }
    }

    internal class AddRootRepositoriesActionParams
    {
        public IEnumerable<DirectoryPath> RepositoryPaths { get; private set; }

        public AddRootRepositoriesActionParams(IEnumerable<DirectoryPath> repositoryPaths)
        {
            RepositoryPaths = repositoryPaths;
        }
    }
}
