/*
 * Signs a user in through the hosted workspace manager's Azure AD flow and wraps the outcome in a
 * LogInUserResult: a returned user gives a successful result, and a null user gives a canceled
 * one.
 */
using Connecter.Teamwork;
using System;
using System.Threading.Tasks;

namespace Connecter.ViewModels.Workspaces
{
    class AuthenticateUserWithAzureADAccount
    {
        private readonly IHostedTeamworkWorkspaceManager mHostedTeamworkWorkspaceManager;

        public AuthenticateUserWithAzureADAccount(
            IHostedTeamworkWorkspaceManager hostedTeamworkWorkspaceManager)
        {
            mHostedTeamworkWorkspaceManager = hostedTeamworkWorkspaceManager;
        }

        public async Task<LogInUserResult> ExecuteAsync()
        {
            LogInUserResult result = null;
            IHostedTeamworkWorkspaceUser user =
                await mHostedTeamworkWorkspaceManager
                    .AuthenticateUserWithAzureAsync();
            // A null user counts as a cancellation. Exceptions from the manager are not caught
            // here and reach the caller.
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
