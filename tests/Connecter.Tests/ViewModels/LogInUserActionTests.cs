using System.Threading.Tasks;
using Connecter.Services;
using Connecter.ViewModels.Workspaces;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// Signing in to a hosted teamwork workspace: the sign-in window's answer picks the
    /// authentication that runs.
    /// </summary>
    public class LogInUserActionTests
    {
        private class ClosedLogInWindow : IHostedTeamworkLogInPresenterService
        {
            public HostedTeamworkLogInWindowResult Show()
            {
                return new HostedTeamworkLogInWindowResult { AuthenticationType = UserAuthenticationType.None };
            }
        }

        [Fact]
        public async Task ClosingTheSignInWindowCancelsWithoutTouchingTheActiveUser()
        {
            // No dialogs and no workspace manager are given: the cancel path must use none of them.
            var action = new LogInUserAction(null, null, null, new ClosedLogInWindow());

            LogInUserResult result = await action.ExecuteAsync();

            Assert.True(result.IsCancelled);
            Assert.Null(result.User);
        }
    }
}
