using Connecter.Teamwork;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Specifies the result of a user information fetch operation.
    /// </summary>
    internal class UserResult
    {
        /// <summary>
        /// Creates a new user result that indicates that a user information fetch operation was cancelled.
        /// </summary>
        public static UserResult Canceled()
        {
            // Workspace is left null here, so a caller has to check IsCancelled before reading
            // Workspace.
            return new UserResult(null, true);
        }

        /// <summary>
        /// Creates a new user result that indicates that a user information fetch operation was successful.
        /// </summary>
        public static UserResult Successful(IHostedTeamworkWorkspaceUser user)
        {
            // The result is marked as not cancelled whatever the user is, and a null user is
            // stored unchanged.
            return new UserResult(user, false);
        }

        /// <summary>
        /// true if the operation has been cancelled; otherwise false.
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// The user information.
        /// </summary>
        public IHostedTeamworkWorkspaceUser User { get; private set; }

        /// <summary>
        /// This is private so that instances can only come from Canceled or Successful, which keeps
        /// the cancel flag and the user consistent.
        /// </summary>
        private UserResult(IHostedTeamworkWorkspaceUser user, bool isCancelled)
        {
            this.User = user;
            this.IsCancelled = isCancelled;
        }
    }
}
