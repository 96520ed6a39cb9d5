/*
 * Lets the user pick a folder and activates the workspace found there, always answering with a
 * WorkspaceActionResult rather than an exception. ExecuteAsync shows the folder browser, then
 * ActivateWorkspaceFromFolderAsync asks the personal workspace manager first and the serverless
 * teamwork manager second whether the folder holds a workspace. A teamwork folder the user is
 * already connected to is activated directly; otherwise a new connection is set up under a user
 * name. Each path that reaches activation opens a loading dialog and passes it to
 * ActivateWorkspaceAsync, which sets the startup workspace, closes the dialog and broadcasts an
 * ActivateWorkspaceMessage.
 */
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;
using System;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Holds only the injected services and no per-run state, so separate ExecuteAsync calls do not
    /// affect each other.
    /// </summary>
    internal class ActivateWorkspaceFromFolderAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;

        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly ITeamworkManagementPresenterService mTeamworkManagementPresenter;

        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;

        /// <summary>
        /// Only stores the services; nothing is checked here, so a missing service fails only when
        /// the path that uses it runs.
        /// </summary>
        public ActivateWorkspaceFromFolderAction
        (
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            IFolderBrowserDialog folderBrowserDialog,

            IPersonalWorkspaceManager personalWorkspaceManager,
            ILoadingDialogPresenterService loadingDialogPresenter,
            ITeamworkManagementPresenterService teamworkManagementPresenter,

            IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager
        )
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mFolderBrowserDialog = folderBrowserDialog;

            mLoadingDialogPresenter = loadingDialogPresenter;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mTeamworkManagementPresenter = teamworkManagementPresenter;

            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
        }

        /// <summary>
        /// The initial None is always overwritten: Canceled, the nested result, or Failed from the
        /// catch.
        /// </summary>
        public async Task<WorkspaceActionResult> ExecuteAsync()
        {
            var result = WorkspaceActionResult.None;
            try
            {
                DirectoryPath directoryPath;
                // BrowseForFolder returning false means the user cancelled, and directoryPath is
                // read only when it returned true.
                if (!mFolderBrowserDialog.BrowseForFolder(
                    message: "Select workspace folder to connect to",
                    folderPath: out directoryPath))
                {
                    result = WorkspaceActionResult.Canceled;
                }
                else
                {
                    // Any exception thrown below that is not caught further down ends here and is
                    // reported as Failed, so the caller always receives a result rather than an
                    // exception.
                    result = await ActivateWorkspaceFromFolderAsync(folderFullPath: directoryPath.FullPath);
                }
            }
            catch (Exception exc)
            {
                // The replacement message is shown in place of the exception's own text.
                mMessageDialog.ShowError(
                    ex: exc,
                    replacementMessage: "Error occured while connecting to workspace");
                result = WorkspaceActionResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// The personal check runs first, so a folder that both managers accept is treated as a
        /// personal workspace.
        /// </summary>
        private async Task<WorkspaceActionResult> ActivateWorkspaceFromFolderAsync(string folderFullPath)
        {
            var result = WorkspaceActionResult.None;

            if (mPersonalWorkspaceManager.FolderContainsValidWorkspace(
                workspaceFullPath: folderFullPath))
            {
                result = await ActivatePersonalWorkspaceAsync(
                    workspaceFullPath: folderFullPath);
            }
            else if (mServerlessTeamworkWorkspaceManager.FolderContainsValidWorkspace(
                workspaceFullPath: folderFullPath))
            {
                // Already-connected teamwork folders skip the user-limit, user-name and
                // duplicate-user checks that ConnectToServerlessTeamworkWorkspaceAsync performs.
                if (mServerlessTeamworkWorkspaceManager.IsConnectedToWorkspace(
                    workspaceFullPath: folderFullPath))
                {
                    result = await ActivateServerlessTeamworkWorkspaceAsync(
                        workspaceFullPath: folderFullPath);
                }
                else
                {
                    result = await ConnectToServerlessTeamworkWorkspaceAsync(
                        workspaceFullPath: folderFullPath);
                }
            }
            else
            {
                // Reached when neither manager accepts the folder; the error is shown here, so
                // ExecuteAsync returns Failed without its catch running.
                var summary = "This folder doesn't contain a valid workspace";
                mMessageDialog.ShowError(
                    message: summary,
                    okButtonCaption: "OK");
                result = WorkspaceActionResult.Failed;
            }
            return result;
        }

        private async Task<WorkspaceActionResult> ActivatePersonalWorkspaceAsync(string workspaceFullPath)
        {
            var result = WorkspaceActionResult.None;

            // The workspace is loaded before the loading dialog opens, so if this throws, the
            // exception reaches ExecuteAsync's catch with no dialog left open.
            var workspace = await mPersonalWorkspaceManager.GetWorkspaceAsync(
                workspaceFullPath: workspaceFullPath);

            var loadingDialog = await this.mLoadingDialogPresenter.ShowLoadingDialogAsync(
                loadingMessage: "Activating workspace...",
                false);

            result = await this.ActivateWorkspaceAsync(
                workspace: workspace,
                loadingDialog: loadingDialog);

            return result;
        }

        private async Task<WorkspaceActionResult> ActivateServerlessTeamworkWorkspaceAsync(string workspaceFullPath)
        {
            var result = WorkspaceActionResult.None;

            var workspace = await this.mServerlessTeamworkWorkspaceManager.GetWorkspaceAsync(
                workspaceFullPath: workspaceFullPath);

            var loadingDialog = await this.mLoadingDialogPresenter.ShowLoadingDialogAsync(
                loadingMessage: "Activating workspace...",
                false);

            result = await this.ActivateWorkspaceAsync(
                workspace: workspace,
                loadingDialog: loadingDialog);

            return result;
        }

        private async Task<WorkspaceActionResult> ConnectToServerlessTeamworkWorkspaceAsync(string workspaceFullPath)
        {
            var result = WorkspaceActionResult.None;

            // The limit is checked before the user is asked for a name, so a full workspace is
            // rejected without any further prompt.
            var isMaxUsersLimitReached = await this.mServerlessTeamworkWorkspaceManager.IsMaxUsersLimitReachedForWorkspaceAsync(
                workspaceFullPath: workspaceFullPath);
            if (isMaxUsersLimitReached)
            {
                // With a MaxUsersCount of 5, the text asks the team to cut existing connections to
                // at most 4, leaving room for this new one.
                string summary = $"{ErrorMessages.MaxWorkspaceEonnectionLimit(this.mServerlessTeamworkWorkspaceManager.MaxUsersCount)}\n\nTo connect now you need to limit your team's existing connections to maximum {(this.mServerlessTeamworkWorkspaceManager.MaxUsersCount - 1)}.\n\nGo to Workspaces > Team Management to manage your connections." ;
                this.mMessageDialog.ShowError(
                    message: summary,
                    okButtonCaption: "OK");
                return WorkspaceActionResult.Failed;
            }
           
            var teamworkUserDialogResult = this.mTeamworkManagementPresenter.ShowSetupTeamworkUserDialog();
            if (teamworkUserDialogResult.IsCanceled)
            {
                return WorkspaceActionResult.Canceled;
            }

            var userName = teamworkUserDialogResult.UserName;
            // A dialog that was confirmed but left the name null or empty is reported as Failed,
            // not Canceled.
            if (StringUtil.IsNullOrEmpty(userName))
            {
                this.mMessageDialog.ShowError(
                    message: "Unable to connect to a Workspace. Did you enter a connection name?",
                    okButtonCaption: "Close");
                return WorkspaceActionResult.Failed;
            }

            // Duplicate names are rejected before the loading dialog opens, so this error appears
            // in a plain message dialog.
            var isUserExists = await this.mServerlessTeamworkWorkspaceManager.UserExistsAsync(
                workspaceFullPath: workspaceFullPath,
                Username: userName);
            if(isUserExists)
            {
                this.mMessageDialog.ShowError(
                    message: $"User '{userName}' already exists",
                    okButtonCaption: "OK");
                return WorkspaceActionResult.Failed;
            }

            var loadingDialog = await this.mLoadingDialogPresenter.ShowLoadingDialogAsync(
                loadingMessage: "Connecting to shared workspace...",
                false);

            // The catch below returns early, so ActivateWorkspaceAsync is reached only after
            // ConnectToWorkspaceAsync has returned normally.
            IWorkspace workspace = null;
            try
            {
                workspace = await this.mServerlessTeamworkWorkspaceManager.ConnectToWorkspaceAsync(
                    workspaceFullPath: workspaceFullPath,
                    userName: userName);
            }
            catch (Exception exc)
            {
                // The full exception and folder path go to the log, while the user sees only the
                // replacement message. The exception is handled here because ExecuteAsync's catch
                // would leave the open loading dialog running.
                sybelio.Diagnostics.Log.Error(exc, "Error while connecting to workspace {0}", workspaceFullPath);
                loadingDialog.StopLoading(
                    ex: exc,
                    replacementMessage: "Error occured while connecting to workspace");
                return WorkspaceActionResult.Failed;
            }

            result = await this.ActivateWorkspaceAsync(
                workspace: workspace, 
                loadingDialog: loadingDialog);

            return result;
        }

        /// <summary>
        /// Closes the loading dialog it is given on both success and failure, so callers hand over
        /// an open dialog and do not close it themselves.
        /// </summary>
        private async Task<WorkspaceActionResult> ActivateWorkspaceAsync(IWorkspace workspace, ILoadingDialog loadingDialog)
        {
            var result = WorkspaceActionResult.None;
            try
            {
                // Setting the startup workspace runs on a thread-pool thread. Closing the dialog
                // and sending the message wait until that work has finished.
                await System.Threading.Tasks.Task.Run(async () =>
                {
                    // The workspace's type picks the manager; any type other than the teamwork
                    // manager's goes to the personal manager.
                    if (workspace.WorkspaceType == this.mServerlessTeamworkWorkspaceManager.WorkspaceType)
                    {
                        await this.mServerlessTeamworkWorkspaceManager.SetStartupWorkspaceAsync(
                            workspace: workspace);
                    }
                    else
                    {
                        await this.mPersonalWorkspaceManager.SetStartupWorkspaceAsync(
                            workspace: workspace);
                    }
                });
                // The dialog is closed and the message sent only after the startup workspace was
                // set, so a failure there never broadcasts an ActivateWorkspaceMessage.
                await loadingDialog.StopLoadingAsync();
                this.mMessageMediator.SendMessage(new ActivateWorkspaceMessage(
                    workspace: workspace));
                result = WorkspaceActionResult.Successful;
            }
            catch (Exception exc)
            {
                // The exception is handled here and turned into an error message on the loading
                // dialog, so ExecuteAsync's catch does not show a second error for it.
                loadingDialog.StopLoading(
                    ActionMessages.GetErrorMessageFromException(exc));
                result = WorkspaceActionResult.Failed;
            }
            return result;
        }
    }
}
