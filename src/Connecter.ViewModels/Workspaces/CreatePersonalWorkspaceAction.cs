/*
 * Creates a personal workspace in a folder the user picks and makes it the active workspace.
 * ExecuteAsync runs the steps in a fixed order: browse for a folder, reject folders that already
 * hold a personal or shared workspace, create the workspace at the current window position, then
 * mark it as the startup workspace and broadcast an ActivateWorkspaceMessage. Each later step runs
 * only when the one before succeeded. Exceptions from creation and activation are logged, shown to
 * the user and turned into a Failed result rather than propagated.
 */
using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using sybelio.Windows;

using Connecter.IO;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Services;
using Connecter.Teamwork;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Holds no state of its own beyond the injected services, so one instance can run ExecuteAsync
    /// more than once.
    /// </summary>
    internal class CreatePersonalWorkspaceAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IWindowLifetimeService mWindowLifetimeService;
        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;

        public CreatePersonalWorkspaceAction(
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            IFolderBrowserDialog folderBrowserDialog,
            IWindowLifetimeService windowLifetimeService,
            IPersonalWorkspaceManager personalWorkspaceManager,
            IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager)
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mFolderBrowserDialog = folderBrowserDialog;
            mWindowLifetimeService = windowLifetimeService;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
        }

        public async Task<WorkspaceActionResult> ExecuteAsync()
        {
            DirectoryPath workspaceDirectory = null;

            // A false return from the browser ends the action as Canceled rather than Failed, so
            // callers can tell a user cancel apart from an error.
            if (!mFolderBrowserDialog.BrowseForFolder("Choose a location for the new workspace", out workspaceDirectory))
            {
                return WorkspaceActionResult.Canceled;
            }         
            else if (!ValidateWorkspaceFolder(workspaceDirectory.FullPath, mMessageDialog, mPersonalWorkspaceManager, mServerlessTeamworkWorkspaceManager))
            {
                // ValidateWorkspaceFolder has already shown the reason, so nothing more is
                // reported here.
                return WorkspaceActionResult.Failed;
            }

            // Creation errors are caught inside the helper, so this await yields a result object
            // rather than throwing.
            CreateWorkspaceResult createWorkspaceResult = await CreateWorkspaceInFolderAsync(workspaceDirectory.FullPath);

            // Create new personal workspace and set as active
            if (createWorkspaceResult.IsSuccessful)
            {
                // Activation is reached only with a successfully created workspace, whose
                // Workspace property is set.
                return await ActivateWorkspaceAsync(createWorkspaceResult.Workspace);
            }
            // The failure was already logged and shown by CreateWorkspaceInFolderAsync.
            return WorkspaceActionResult.Failed;            
        }

        /// <summary>
        /// Also checks the folder of a new shared workspace (CreateServerlessTeamworkWorkspaceAction).
        /// </summary>
        internal static bool ValidateWorkspaceFolder(string workspaceFullPath, IMessageDialog messageDialog, IPersonalWorkspaceManager personalWorkspaceManager, IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager)
        {
            // The personal check runs first, so a folder holding both kinds of workspace reports
            // the personal one; true is returned only when neither manager finds a valid
            // workspace.
            if (personalWorkspaceManager.FolderContainsValidWorkspace(workspaceFullPath))
            {
                messageDialog.ShowErrorAsync("This folder already contains a personal workspace");
                return false;
            }
            if (serverlessTeamworkWorkspaceManager.FolderContainsValidWorkspace(workspaceFullPath))
            {
                messageDialog.ShowErrorAsync("This folder already contains a shared workspace");
                return false;
            }
            return true;
        }

        private async Task<CreateWorkspaceResult> CreateWorkspaceInFolderAsync(string workspaceFullPath)
        {
            CreateWorkspaceResult result = null;

            try
            {
                // The conversions sit inside the try, so a position that cannot be converted to an
                // int also ends in the error dialog and a Failed result.
                int windowPosX = Convert.ToInt32(mWindowLifetimeService.WindowPosX);
                int windowPosY = Convert.ToInt32(mWindowLifetimeService.WindowPosY);
                var workspace = await mPersonalWorkspaceManager.CreateNewWorkspaceAsync(workspaceFullPath, windowPosX, windowPosY);
                result = CreateWorkspaceResult.Successful(workspace);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while creating new personal workspace in  {0}", workspaceFullPath);
                var message = ActionMessages.GetErrorMessageFromException(e);
                mMessageDialog.ShowError(message, "OK");

                // Workspace folder already validated above, so if we got here it must be an unexpected error
                result = CreateWorkspaceResult.Failed();
            }          

            return result;
        }

        private async Task<WorkspaceActionResult> ActivateWorkspaceAsync(IWorkspace workspace)
        {
            // Both the success and the catch path overwrite this, so None is never returned.
            WorkspaceActionResult result = WorkspaceActionResult.None; // Set in warious states inside method below
            try
            {
                // The startup workspace is stored before the activation message is sent; if
                // storing throws, no message goes out and the result is Failed.
                await mPersonalWorkspaceManager.SetStartupWorkspaceAsync(workspace);
                mMessageMediator.SendMessage(new ActivateWorkspaceMessage(workspace));
                result = WorkspaceActionResult.Successful;
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while activating new personal workspace");
                var message = ActionMessages.GetErrorMessageFromException(e);
                mMessageDialog.ShowError(message, "OK");
                result = WorkspaceActionResult.Failed;
            }
            return result;
        }

        /// <summary>
        /// Carries the outcome of creation between CreateWorkspaceInFolderAsync and ExecuteAsync;
        /// Workspace stays null when IsSuccessful is false.
        /// </summary>
        private class CreateWorkspaceResult
        {
            public static CreateWorkspaceResult Failed()
            {
                return new CreateWorkspaceResult()
                {
                    IsSuccessful = false
                };
            }

            public static CreateWorkspaceResult Successful(IWorkspace workspace)
            {
                return new CreateWorkspaceResult()
                {
                    IsSuccessful = true,
                    Workspace = workspace
                };
            }

            public bool IsSuccessful { get; private set; }

            public IWorkspace Workspace { get; private set; }

            /// <summary>
            /// Private so instances come only from Failed and Successful, keeping IsSuccessful and
            /// Workspace consistent.
            /// </summary>
            private CreateWorkspaceResult()
            {

            }
        }
    }
}
