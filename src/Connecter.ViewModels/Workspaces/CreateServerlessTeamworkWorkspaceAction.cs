using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;

using Connecter.IO;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Creates a shared (serverless teamwork) workspace in a folder the user picks, under the
    /// connection name and workspace password asked by the new workspace dialog, and makes it the
    /// startup workspace and active, as CreatePersonalWorkspaceAction does for a personal one.
    /// </summary>
    internal class CreateServerlessTeamworkWorkspaceAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly ITeamworkManagementPresenterService mTeamworkManagementPresenter;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;

        public CreateServerlessTeamworkWorkspaceAction(
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            IFolderBrowserDialog folderBrowserDialog,
            ITeamworkManagementPresenterService teamworkManagementPresenter,
            IPersonalWorkspaceManager personalWorkspaceManager,
            IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager)
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mFolderBrowserDialog = folderBrowserDialog;
            mTeamworkManagementPresenter = teamworkManagementPresenter;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
        }

        public async Task<WorkspaceActionResult> ExecuteAsync()
        {
            DirectoryPath workspaceDirectory;
            if (!mFolderBrowserDialog.BrowseForFolder("Choose a shared folder for the new workspace", out workspaceDirectory))
                return WorkspaceActionResult.Canceled;

            if (!CreatePersonalWorkspaceAction.ValidateWorkspaceFolder(workspaceDirectory.FullPath, mMessageDialog, mPersonalWorkspaceManager, mServerlessTeamworkWorkspaceManager))
                return WorkspaceActionResult.Failed;

            var setup = mTeamworkManagementPresenter.ShowSetupNewWorkspaceDialog();
            if (setup.IsCanceled)
                return WorkspaceActionResult.Canceled;

            if (StringUtil.IsNullOrEmpty(setup.UserName))
            {
                mMessageDialog.ShowError("Unable to create a Workspace. Did you enter a connection name?", "Close");
                return WorkspaceActionResult.Failed;
            }

            IWorkspace workspace;
            try
            {
                workspace = await mServerlessTeamworkWorkspaceManager.CreateNewWorkspaceAsync(workspaceDirectory.FullPath, setup.UserName, setup.WorkspacePassword);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while creating new shared workspace in {0}", workspaceDirectory.FullPath);
                mMessageDialog.ShowError(ActionMessages.GetErrorMessageFromException(e), "OK");
                return WorkspaceActionResult.Failed;
            }

            try
            {
                await mServerlessTeamworkWorkspaceManager.SetStartupWorkspaceAsync(workspace);
                mMessageMediator.SendMessage(new ActivateWorkspaceMessage(workspace));
                return WorkspaceActionResult.Successful;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while activating new shared workspace");
                mMessageDialog.ShowError(ActionMessages.GetErrorMessageFromException(e), "OK");
                return WorkspaceActionResult.Failed;
            }
        }
    }
}
