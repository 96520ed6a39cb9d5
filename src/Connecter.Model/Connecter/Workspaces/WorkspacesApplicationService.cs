using System;
using System.Threading.Tasks;

using sybelio;
using sybelio.Diagnostics;

using Connecter.Services;
using System.ComponentModel.Composition;
using Connecter.Messaging;
using Connecter.Personal;
using Connecter.Teamwork;

namespace Connecter.Workspaces
{
    /// <summary>
    /// Shared creation policy means every import gets the same instance. This is fine because the
    /// class keeps no state beyond the injected services.
    /// </summary>
    [Export(typeof(IWorkspacesApplicationService))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    class WorkspacesApplicationService : IWorkspacesApplicationService
    {
        #region Private nonstatic fields
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;

        private readonly ISettingsManager mSettingsManager;

        private readonly IMultiButtonDialog mMultiButtonDialog;

        private readonly IPersonalWorkspaceManager mPersonalWorkspaceManager;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;
        private readonly IServerlessTeamworkWorkspaceManager mServerlessTeamworkWorkspaceManager;
        private readonly IHostedTeamworkLogInPresenterService mHostedTeamworkLogInPresenterService;
        #endregion

        #region Constructor
        [ImportingConstructor]
        public WorkspacesApplicationService(IMessageDialog messageDialog, IMessageMediator messageMediator,
            ISettingsManager settingsManager, IMultiButtonDialog multiButtonDialog, IPersonalWorkspaceManager personalWorkspaceManager, ILoadingDialogPresenterService loadingDialogPresenter, IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager, IServerlessTeamworkWorkspaceManager serverlessTeamworkWorkspaceManager, IHostedTeamworkLogInPresenterService hostedTeamworkLogInPresenterService)
        {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mSettingsManager = settingsManager;
            mMultiButtonDialog = multiButtonDialog;
            mPersonalWorkspaceManager = personalWorkspaceManager;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
            mServerlessTeamworkWorkspaceManager = serverlessTeamworkWorkspaceManager;
            mHostedTeamworkLogInPresenterService = hostedTeamworkLogInPresenterService;
        }
        #endregion

        #region Public methods.
        #region Authentication
        /// <summary>
        /// Logs out the current workspace user.
        /// </summary>
        /// <returns>The result of the logout operation.</returns>
        public async Task<WorkspaceActionResult> LogoutAsync()
        {
            try
            {
                MessageDialogResult result = await mMessageDialog.ShowQuestionWithWarningAsync("Log out?", "Yes", "No");

                if (result == MessageDialogResult.Yes)
                {
                    IWorkspace startup;
                    // The startup workspace is read before the active user is removed, so the
                    // check below compares against the state from before logout.
                    bool hasStartup = mHostedTeamworkWorkspaceManager.TryGetStartupWorkspace(out startup);

                    // This runs whenever the user confirms, even if there is no startup workspace.
                    // In that case no restart is requested and the result is still Success.
                    await mHostedTeamworkWorkspaceManager.RemoveActiveUserAsync();

                    // User will have to select a workspace if they logout from the active one
                    // so restart the app
                    if (hasStartup)
                    {
                        // The info dialog appears only when logging out of the active startup
                        // workspace. The restart message is sent whenever a startup workspace
                        // exists, whether or not the dialog was shown.
                        if (mSettingsManager.ActiveWorkspace != null &&
                            mSettingsManager.ActiveWorkspace.Equals(startup))
                        {
                            await mMessageDialog.ShowInfoAsync("Logout successful.\nConnecter will restart");
                        }

                        // Fire an event to request a restart
                        mMessageMediator.SendMessage<String>("RestartApplicationMessage");
                    }

                    return WorkspaceActionResult.Successful;
                }
                return WorkspaceActionResult.Canceled;

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error when logout");
                return WorkspaceActionResult.Failed;
            }
        }

        /// <summary>
        /// Logs out the current user and presents the UI to allow the user
        /// to log in as another workspace user.
        /// </summary>
        /// <returns>The result of the account switching operation.</returns>
        public async Task<WorkspaceActionResult> SwitchAccountAsync()
        {
            // "Got it" maps to Yes. Cancel, or any other result, returns Canceled without logging
            // anyone out.
            MessageDialogResult result = await mMessageDialog.ShowQuestionAsync((IconID)"InfoIconGeometry", "When you switch accounts, the current user is logged out.", "Got it", "Cancel", false, "Cancel");

            if (result == MessageDialogResult.Yes)
            {
                // This method has no try/catch, so exceptions from activation or the dialogs reach
                // the caller.
                ActivateHostedTeamworkWorkspaceResult teamWorkResult =
                    await ActivateHostedTeamworkWorkspaceAsync();

                // A restart is requested only when activation did not report Successful but the
                // logged-in user id changed. The activation status is returned either way.
                if (teamWorkResult.Status != WorkspaceActionResult.Successful &&
                    teamWorkResult.UserLoginStatus == ActivateWorkspaceUserLoginStatus.LoggedIn)
                {
                    await mMessageDialog.ShowInfoAsync("You have switched the active " +
                        "account.\nConnecter will restart.");

                    // Fire an event to request a restart
                    mMessageMediator.SendMessage<String>("RestartApplicationMessage");
                }
                return teamWorkResult.Status;
            }
            return WorkspaceActionResult.Canceled;
        }
        #endregion

        #region Workspace activation
        /// <summary>
        /// Activates the specified workspace.
        /// </summary>
        /// <param name="workspace">The workspace to activate.</param>
        /// <returns>The result of workspace activation.</returns>
        public async Task<WorkspaceActionResult> ActivatekWorkspaceAsync(IWorkspace workspace)
        {
            // A null user leaves the choice of user to the activation action for whatever
            // workspace type is passed.
            ActivateWorkspaceAction action = new ActivateWorkspaceAction(
                mMessageMediator,
                mPersonalWorkspaceManager,
                mLoadingDialogPresenter,
                mServerlessTeamworkWorkspaceManager,
                mHostedTeamworkWorkspaceManager,
                new ActivateWorkspaceActionParams(workspace, null)
            );
            // ConfigureAwait(false) lets the continuation run off the captured context. Nothing
            // after the await touches UI state, so only the result is returned.
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Activates the Hosted Teamwork workspace with its default user.
        /// </summary>
        /// <returns>The workspace activation result.</returns>
        public async Task<ActivateHostedTeamworkWorkspaceResult>
            ActivateHostedTeamworkWorkspaceAsync()
        {
            // This overload builds its own action with the log-in presenter and multi-button
            // dialog, unlike the explicit-user overload below.
            ActivateHostedTeamworkWorkspaceAction action =
                new ActivateHostedTeamworkWorkspaceAction(
                    mMessageDialog,
                    mMessageMediator,
                    mMultiButtonDialog,
                    mLoadingDialogPresenter,
                    mHostedTeamworkWorkspaceManager,
                    mHostedTeamworkLogInPresenterService
                );
            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Activates the specified workspace with the specified user.
        /// </summary>
        /// <param name="workspace">The workspace to activate.</param>
        /// <param name="user">The user to log in.</param>
        /// <returns>The result of workspace activation.</returns>
        public async Task<WorkspaceActionResult> ActivateHostedTeamworkWorkspaceAsync(
            IHostedTeamworkWorkspace workspace, IHostedTeamworkWorkspaceUser user)
        {
            // The same action type as ActivatekWorkspaceAsync is used here, but the caller
            // supplies the user instead of passing null.
            ActivateWorkspaceAction action = new ActivateWorkspaceAction(
                mMessageMediator,
                mPersonalWorkspaceManager,
                mLoadingDialogPresenter,
                mServerlessTeamworkWorkspaceManager,
                mHostedTeamworkWorkspaceManager,
                new ActivateWorkspaceActionParams(workspace, user)
            );

            return await action.ExecuteAsync().ConfigureAwait(false);
        }
        #endregion
        #endregion
    }
}
