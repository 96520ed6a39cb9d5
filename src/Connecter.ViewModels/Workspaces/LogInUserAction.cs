/*
 * Shows the login window and runs the authentication path for the chosen type: Azure AD, email and
 * password, or a canceled result when the type is None. Any user the path returns becomes the
 * workspace manager's active user before the result is returned.
 */
using System;
using System.Threading.Tasks;
using Connecter.Services;

namespace Connecter.ViewModels.Workspaces
{
    class LogInUserAction
    {
        readonly IMessageDialog mMessageDialog;
        readonly ILoadingDialogPresenterService mLoadingDialogPresenter;
        readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;
        readonly IHostedTeamworkLogInPresenterService mHostedTeamworkLogInPresenterService;

        public LogInUserAction(IMessageDialog messageDialog, ILoadingDialogPresenterService loadingDialogPresenter, IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager, IHostedTeamworkLogInPresenterService hostedTeamworkLogInPresenterService)
        {
            mMessageDialog = messageDialog;
            mLoadingDialogPresenter = loadingDialogPresenter;
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
            mHostedTeamworkLogInPresenterService = hostedTeamworkLogInPresenterService;
        }

        public async Task<LogInUserResult> ExecuteAsync()
        {
            LogInUserResult result = null;

            // The window's AuthenticationType picks the branch below; Email and Password are read
            // only on the UserCredentials path.
            var loginWindowResult = mHostedTeamworkLogInPresenterService.Show();

            switch (loginWindowResult.AuthenticationType)
            {
                case UserAuthenticationType.AzureID:
                {
                    var azureADAuthenticationAction = new AuthenticateUserWithAzureADAccount(mHostedTeamworkWorkspaceManager);

                    // ConfigureAwait(false) lets the rest of the method resume off the caller's
                    // context, so later steps here must not rely on the UI thread.
                    result = await azureADAuthenticationAction.ExecuteAsync().ConfigureAwait(false);

                    break;
                }
                case UserAuthenticationType.UserCredentials:
                {
                    var authenticateUserWithCredentialsParams = new AuthenticateUserWithCredentialsActionParams(loginWindowResult.Email, loginWindowResult.Password);

                    var authenticationAction = new AuthenticateUserWithCredentialsAction(mMessageDialog, mLoadingDialogPresenter, mHostedTeamworkWorkspaceManager, authenticateUserWithCredentialsParams);

                    result = await authenticationAction.ExecuteAsync().ConfigureAwait(false);

                    break;
                }
                case UserAuthenticationType.None:
                {
                    result = LogInUserResult.Canceled();

                    break;
                }
                default:
                {
                    // A new UserAuthenticationType value needs its own case here, or choosing it
                    // makes login throw.
                    throw new NotSupportedException("Authentication type not supported");
                }
            }
                

            // Each case either assigns result or throws, so result is not null here; a null User
            // skips activation.
            if(result.User != null)
            {
                // This is awaited before returning, so the active user is already set when the
                // caller's task completes.
                await mHostedTeamworkWorkspaceManager.SetActiveUserAsync(result.User).ConfigureAwait(false);
            }

            return result;
        }
    }


}
