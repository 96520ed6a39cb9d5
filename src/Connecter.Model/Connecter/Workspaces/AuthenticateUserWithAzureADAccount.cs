/*
 * Runs the hosted manager's Azure sign-in and wraps the outcome in a LogInUserResult: a returned
 * user becomes Successful, and a null user becomes Canceled. Exceptions from the sign-in are not
 * caught here and reach the caller.
 */
using System.Threading.Tasks;
using Connecter.Teamwork;

namespace Connecter.Workspaces
{
    internal class AuthenticateUserWithAzureADAccount
    {
        private readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;

        public AuthenticateUserWithAzureADAccount(IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager)
        {
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
        }

        public async Task<LogInUserResult> ExecuteAsync()
        {
            LogInUserResult result = null;
            var user = await mHostedTeamworkWorkspaceManager.AuthenticateUserWithAzureAsync();

            // A null user is reported as a cancellation, not as a failure.
            if (user != null)
            {
                result = LogInUserResult.Successful(user);
            }
            else
            {
                result = LogInUserResult.Canceled();
            }
            return result;
        }

    }
}
