/*
 * Validates an email and password, then authenticates them against the hosted workspace manager
 * while a loading dialog is shown, producing a LogInUserResult. ExecuteAsync checks the inputs
 * first and reports an empty field through the message dialog without contacting the server. Only
 * when both fields are present does it call TryAuthenticateUserAsync, which opens the loading
 * dialog, maps any authentication exception to an error message and passes that message on when
 * closing the dialog. Failed validation and failed authentication both end as a canceled result.
 */
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Workspaces
{
    class AuthenticateUserWithCredentialsAction
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        private readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;
        private readonly AuthenticateUserWithCredentialsActionParams mParams;

        public AuthenticateUserWithCredentialsAction(
            IMessageDialog messageDialog,
            ILoadingDialogPresenterService loadingDialogPresenter,
            IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager,
            AuthenticateUserWithCredentialsActionParams prms)
        {
            mMessageDialog = messageDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
            mParams = prms;
        }

        public async Task<LogInUserResult> ExecuteAsync()
        {
            LogInUserResult result = null;
            // Email is checked before password, so when both are empty only the email error is
            // shown.
            if (StringUtil.IsNullOrEmpty(mParams.Email))
            {
                await mMessageDialog.ShowErrorAsync("Email cannot be empty")
                    .ConfigureAwait(false);
                result = LogInUserResult.Canceled();
            }
            else if (StringUtil.IsNullOrEmpty(mParams.Password))
            {
                await mMessageDialog.ShowErrorAsync("Password cannot be empty")
                    .ConfigureAwait(false);
                result = LogInUserResult.Canceled();
            }
            else
            {
                IHostedTeamworkWorkspaceUser user =
                    await TryAuthenticateUserAsync()
                        .ConfigureAwait(false);
                if (user == null)
                {
                    result = LogInUserResult.Canceled();
                }
                else
                {
                    result = LogInUserResult.Successful(user);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when the manager throws, after logging the exception, and ExecuteAsync
        /// turns that null into a canceled result.
        /// </summary>
        private async Task<IHostedTeamworkWorkspaceUser> TryAuthenticateUserAsync()
        {
            IHostedTeamworkWorkspaceUser user = null;
            ILoadingDialog loadingDialog = await mLoadingDialogPresenter
                .ShowLoadingDialogAsync("Authenticating...", false)
                .ConfigureAwait(false);
            string errorMessage = null;
            try
            {
                user = await mHostedTeamworkWorkspaceManager
                    .AuthenticateUserAsync(mParams.Email, mParams.Password)
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while authenticating user");
                // An InvalidUsernameOrPasswordExeption shows its own Message text. Connection
                // failures get a fixed text, and every other exception gets a generic one.
                if (e is WebException)
                {
                    errorMessage = "Error while connecting to server";
                }
                else if (e is InvalidUsernameOrPasswordExeption)
                {
                    errorMessage = e.Message;
                }
                else
                {
                    errorMessage = "Unknown error occured";
                }
            }

            // Reached on both success and failure, so the dialog opened above is always stopped.
            // errorMessage is still null here when authentication succeeded.
            await loadingDialog.StopLoadingAndWaitToCloseAsync(errorMessage)
                .ConfigureAwait(false);
            return user;
        }
    }
}
