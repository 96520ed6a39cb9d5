/*
 * Outcome of a login attempt built by two factories. Canceled has no user and sets IsCancelled,
 * and Successful carries the user. IsSuccessful follows User, so Successful(null) reports neither
 * success nor cancellation.
 */
using Connecter.Teamwork;

namespace Connecter
{
    public class LogInUserResult
    {
        public bool IsCancelled { get; private set; }

        public bool IsSuccessful => User != null;

        public IHostedTeamworkWorkspaceUser User { get; private set; }

        public static LogInUserResult Canceled()
        {
            return new LogInUserResult(null, true);
        }

        public static LogInUserResult Successful(IHostedTeamworkWorkspaceUser user)
        {
            return new LogInUserResult(user, false);
        }

        private LogInUserResult(IHostedTeamworkWorkspaceUser user, bool isCancelled)
        {
            User = user;
            IsCancelled = isCancelled;
        }
    }
}
