/*
 * Checks an email and password, then authenticates them through the hosted teamwork workspace
 * manager while a loading dialog is shown. The result is either successful and carries the user,
 * or canceled. ExecuteAsync rejects the first empty field with an error dialog, so authentication
 * only runs when both fields are present. TryAuthenticateUserAsync turns any exception into a
 * message for the loading dialog and returns null, which ExecuteAsync reports as canceled.
 */
using Connecter.Services;
using Connecter.Teamwork;
using sybelio.Diagnostics;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Connecter.Workspaces
{
    internal class AuthenticateUserWithCredentialsAction
    {
        readonly IMessageDialog mMessageDialog;
        readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;
        readonly AuthenticateUserWithCredentialsActionParams mParams;

        public AuthenticateUserWithCredentialsAction(IMessageDialog messageDialog, ILoadingDialogPresenterService loadingDialogPresenter, IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager, AuthenticateUserWithCredentialsActionParams prms)
        {
            mMessageDialog = messageDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
            mParams = prms;
        }

        /// <summary>
        /// Empty input and failed authentication both return Canceled, so a caller cannot tell them
        /// apart from the result alone.
        /// </summary>
        public async Task<LogInUserResult> ExecuteAsync()
        {
            if (StringUtil.IsNullOrEmpty(mParams.Email))
            {
                await mMessageDialog.ShowErrorAsync("Email cannot be empty").ConfigureAwait(false);
                return LogInUserResult.Canceled();
            }

            if (StringUtil.IsNullOrEmpty(mParams.Password))
            {
                await mMessageDialog.ShowErrorAsync("Password cannot be empty").ConfigureAwait(false);
                return LogInUserResult.Canceled();
            }

            var user = await TryAuthenticateUserAsync().ConfigureAwait(false);

            if (user == null)
            {
                return LogInUserResult.Canceled();
            }

            return LogInUserResult.Successful(user);
        }

        async Task<IHostedTeamworkWorkspaceUser> TryAuthenticateUserAsync()
        {
            // The dialog opens before the try block, so both the success path and the failure path
            // reach the single stop call below.
            var loadingDialog = await mLoadingDialogPresenter.ShowLoadingDialogAsync("Authenticating...", false).ConfigureAwait(false);

            IHostedTeamworkWorkspaceUser user = null;
            string errorMessage = null;
            try
            {
                user = await mHostedTeamworkWorkspaceManager.AuthenticateUserAsync(mParams.Email, mParams.Password).ConfigureAwait(false);
            }
            catch(Exception ex)
            {
                Log.Error(ex, "Error while authenticating user");

                // Network failures get a fixed message, credential rejections show the exception's
                // own text, and any other error gets a generic message.
                if(ex is WebException)
                {
                    errorMessage = "Error while connecting to server";
                }
                else if(ex is InvalidUsernameOrPasswordExeption)
                {
                    errorMessage = ex.Message;
                }
                else
                {
                    errorMessage = "Unknown error occured";
                }                
            }

            // On success errorMessage is still null; this call is awaited before the user is
            // returned.
            await loadingDialog.StopLoadingAndWaitToCloseAsync(errorMessage).ConfigureAwait(false);

            return user;
        }
    }

    /// <summary>
    /// Holds the credentials, which are assigned only in the constructor because the setters are
    /// private.
    /// </summary>
    internal class AuthenticateUserWithCredentialsActionParams
    {
        public string Email { get; private set; }
        public string Password { get; private set; }

        public AuthenticateUserWithCredentialsActionParams(string email, string password)
        {
            Email = email;
            Password = password;
        }
    }
}
