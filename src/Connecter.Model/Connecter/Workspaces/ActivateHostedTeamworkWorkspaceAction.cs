/*
 * Runs the interactive flow that signs a user in to a hosted teamwork service, lets them pick one
 * of their workspaces and makes it the startup workspace. ExecuteAsync drives the steps in order:
 * log in, fetch workspaces behind a loading dialog, show one button per workspace, then store the
 * chosen one and broadcast an ActivateWorkspaceMessage. Each step returns a result object, and a
 * cancel at any step ends the flow with a Canceled result. The login status field is shared across
 * steps so that failure results report whether sign-in had already succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Services;
using Connecter.Messaging;
using Connecter.Teamwork;
namespace Connecter.Workspaces {
    class ActivateHostedTeamworkWorkspaceAction {
        readonly IMessageDialog mMessageDialog;
        readonly IMessageMediator mMessageMediator;
        readonly IMultiButtonDialog mMultiButtonDialog;
        readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;
        /// <summary>
        /// Set to LoggedIn once authentication succeeds; until then it keeps its default value,
        /// which is what a Failed result carries if the login step itself throws.
        /// </summary>
        ActivateWorkspaceUserLoginStatus mUserLoginStatus;
        readonly IHostedTeamworkLogInPresenterService mHostedTeamworkLogInPresenterService;

        public ActivateHostedTeamworkWorkspaceAction (IMessageDialog messageDialog, IMessageMediator messageMediator, IMultiButtonDialog multiButtonDialog, ILoadingDialogPresenterService loadingDialogPresenter, IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager, IHostedTeamworkLogInPresenterService hostedTeamworkLogInPresenterService) {
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mMultiButtonDialog = multiButtonDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
            mHostedTeamworkLogInPresenterService = hostedTeamworkLogInPresenterService;
        }

        /// <summary>
        /// Wraps the whole flow so an exception from any step is logged, shown in a message dialog
        /// and returned as a Failed result instead of propagating. Errors caught inside
        /// GetWorkspacesForUserAsync and ActivateWorkspaceAsync never reach this catch.
        /// </summary>
        public async Task<ActivateHostedTeamworkWorkspaceResult> ExecuteAsync () {
            ActivateHostedTeamworkWorkspaceResult activateTeamworkWorkspaceResult = null;
            try {
                activateTeamworkWorkspaceResult = await ActivateHostedTeamworkWorkspaceAsync ();
            } catch (Exception ex) {
                sybelio.Diagnostics.Log.Error (ex, "Error while connecting to HostedTeamworkWorkspace");
                mMessageDialog.ShowError (WorkspacesActionMessages.GetErrorMessageFromException (ex));
                activateTeamworkWorkspaceResult = ActivateHostedTeamworkWorkspaceResult.Failed (mUserLoginStatus, ex);
            }
            return activateTeamworkWorkspaceResult;
        }

        async Task<ActivateHostedTeamworkWorkspaceResult> ActivateHostedTeamworkWorkspaceAsync () {
            LogInUserResult logInUserResult = await AuthenticateUserAsync ();
            // A cancelled login reports NotLoggedIn explicitly, because the status field has not
            // been set at this point.
            if (logInUserResult.IsCancelled)
                return ActivateHostedTeamworkWorkspaceResult.Canceled (ActivateWorkspaceUserLoginStatus.NotLoggedIn);

            IHostedTeamworkWorkspaceUser user = logInUserResult.User;
            this.mUserLoginStatus = ActivateWorkspaceUserLoginStatus.LoggedIn;
            GetWorkspacesResult getWorkspacesResult = await GetWorkspacesForUserAsync (user);

            if (getWorkspacesResult.IsCancelled)
                return ActivateHostedTeamworkWorkspaceResult.Canceled (this.mUserLoginStatus);

            // An empty workspace list ends the flow as Canceled rather than Failed, after telling
            // the user why.
            if (getWorkspacesResult.Workspaces.Any () == false) {
                mMessageDialog.ShowErrorAsync ("You don't have access to any workspaces");
                return ActivateHostedTeamworkWorkspaceResult.Canceled (this.mUserLoginStatus);
            }
            PickWorkspaceResult pickWorkspaceResult = AskUserToPickWorkspace( getWorkspacesResult.Workspaces );
            if (pickWorkspaceResult.IsCancelled)
                return ActivateHostedTeamworkWorkspaceResult.Canceled( mUserLoginStatus );
            return await ActivateWorkspaceAsync (user, pickWorkspaceResult.Workspace);
        }

        async Task<LogInUserResult> AuthenticateUserAsync () {
            // Show returns the sign-in method the user chose, together with any email and password
            // they typed.
            HostedTeamworkLogInWindowResult hostedTeamworkAccessInfoResult = mHostedTeamworkLogInPresenterService.Show ();

            // None means the login window was dismissed, so it counts as a cancel. Any other
            // value falls through to NotSupportedException, which ExecuteAsync reports as a
            // failure.
            switch (hostedTeamworkAccessInfoResult.AuthenticationType) {
                case UserAuthenticationType.AzureID:
                    AuthenticateUserWithAzureADAccount azureADAuthentication = new AuthenticateUserWithAzureADAccount (mHostedTeamworkWorkspaceManager);
                    return await azureADAuthentication.ExecuteAsync ().ConfigureAwait (false);

                case UserAuthenticationType.None:
                    return LogInUserResult.Canceled ();

                // Email and password are used only on this path; the credentials action also gets
                // the dialogs so it can report its own progress and errors.
                case UserAuthenticationType.UserCredentials:
                    var usernamePasswordCredential = new AuthenticateUserWithCredentialsActionParams (hostedTeamworkAccessInfoResult.Email, hostedTeamworkAccessInfoResult.Password);
                    AuthenticateUserWithCredentialsAction credentialsAuthentication = new AuthenticateUserWithCredentialsAction (mMessageDialog, mLoadingDialogPresenter, mHostedTeamworkWorkspaceManager, usernamePasswordCredential);
                    return await credentialsAuthentication.ExecuteAsync ().ConfigureAwait (false);
            }

            throw new NotSupportedException ($"Authentication type not supported");
        }

        async Task<GetWorkspacesResult> GetWorkspacesForUserAsync (IHostedTeamworkWorkspaceUser user) {
            // The loading dialog opens before the request and is stopped on both the success and
            // the error path, so it is not left on screen.
            ILoadingDialog loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync ("Acquiring workspaces...");
            try {
                IEnumerable<IHostedTeamworkWorkspace> workspaces = await mHostedTeamworkWorkspaceManager.GetWorkspacesForUserAsync (user);
                await loadingDialog.StopLoadingAsync ();
                return GetWorkspacesResult.Successful (workspaces);
            } catch (Exception ex) {
                sybelio.Diagnostics.Log.Error (ex, "Error while getting workspaces for user");

                // A credentials failure closes the dialog without text; other errors close it with
                // a short message, e.g. a WebException shows "Error while connecting to server"
                // and anything else "Error occured".
                if ((ex is InvalidUsernameOrPasswordExeption)) {

                    loadingDialog.StopLoading ();
                } else {
                    string errorMessage = null;
                    if (ex is System.Net.WebException)
                        errorMessage = "Error while connecting to server";
                    else if (ex is InvalidUsernameOrPasswordExeption)
                        errorMessage = ex.Message;
                    else
                        errorMessage = "Error occured";

                    loadingDialog.StopLoading (errorMessage);
                }
            }
            // Reached only after the catch; the error has already been shown through the loading
            // dialog, so the flow returns Canceled instead of throwing to ExecuteAsync.
            return GetWorkspacesResult.Canceled ();
        }

        /// <summary>
        /// Each button's action stores its workspace in the captured local. The local is read right
        /// after ShowDialog returns, so if no button action has run by then it stays null and the
        /// result is Canceled.
        /// </summary>
        PickWorkspaceResult AskUserToPickWorkspace (IEnumerable<IHostedTeamworkWorkspace> workspaces) {
            IHostedTeamworkWorkspace workspace = null;
            MultiButtonDialogOptions options = new MultiButtonDialogOptions ("SELECT WORKSPACE", "WorkspacesWindowIconGeometry");
            IEnumerable<ButtonInfo> buttons =
                from w in workspaces
                select new ButtonInfo (w.DisplayName, () => workspace = w);
            options.SetButtons (buttons);
            mMultiButtonDialog.ShowDialog (options);
            if (workspace != null) {
                return PickWorkspaceResult.Successful (workspace);
            }
            return PickWorkspaceResult.Canceled ();
        }

        async Task<ActivateHostedTeamworkWorkspaceResult> ActivateWorkspaceAsync (IHostedTeamworkWorkspaceUser user, IHostedTeamworkWorkspace workspace) {
            ActivateHostedTeamworkWorkspaceResult activateTeamworkWorkspaceResult = null;
            ILoadingDialog loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync ("Activating workspace...");
            try {
                await mHostedTeamworkWorkspaceManager.SetStartupWorkspaceAsync (user, workspace);
                await loadingDialog.StopLoadingAsync ();
                // The message is sent only after SetStartupWorkspaceAsync completes and the dialog
                // is stopped, so listeners are not told about a workspace whose startup setting
                // failed.
                mMessageMediator.SendMessage (new ActivateWorkspaceMessage (workspace));
                activateTeamworkWorkspaceResult = ActivateHostedTeamworkWorkspaceResult.Successful (workspace);
            } catch (Exception ex) {
                sybelio.Diagnostics.Log.Error (ex, "Error while settings startup workspace");
                string errorMessage = BuildErrorMessage (ex);
                // Failures here are shown through the loading dialog and returned as Failed with
                // the current status, which is LoggedIn because this step runs only after a
                // successful login.
                loadingDialog.StopLoading (errorMessage);
                activateTeamworkWorkspaceResult = ActivateHostedTeamworkWorkspaceResult.Failed (mUserLoginStatus, ex);
            }
            return activateTeamworkWorkspaceResult;
        }

        /// <summary>
        /// Builds a fixed heading plus a detail line for three known workspace exceptions, e.g.
        /// WorkspaceNotFoundException gives "Connecting to workspace failed" followed by a blank
        /// line and "Cannot find workspace"; any other exception gets the heading alone. Only
        /// WorkspaceAccessException adds the exception's own text.
        /// </summary>
        string BuildErrorMessage (Exception ex) {
            string errorMessage = "Connecting to workspace failed";
            if (ex is WorkspaceAccessException) {
                errorMessage += $"\n\n{ex.Message}";
            } else if (ex is WorkspaceNotFoundException) {
                errorMessage += "\n\nCannot find workspace";
            } else if (ex is WorkspaceNotAccessibleException) {
                errorMessage += "\n\nWorkspace is not accessible";
            }

            return errorMessage;
        }
    }
}
