using Connecter.Teamwork;

namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Specifies the result of a workspace picking operation.
    /// </summary>
    internal class PickWorkspaceResult
    {
        /// <summary>
        /// Creates a new result that indicates that a workspace picking operation was cancelled.
        /// </summary>
        public static PickWorkspaceResult Canceled()
        {
            // Workspace is null for a cancelled pick, so IsCancelled has to be checked before
            // Workspace is used.
            return new PickWorkspaceResult(null, true);
        }

        /// <summary>
        /// Creates a new result that indicates that a workspace picking operation was successful.
        /// </summary>
        /// <param name="workspace">The selected workspace.</param>
        public static PickWorkspaceResult Successful(IHostedTeamworkWorkspace workspace)
        {
            // The picked workspace is stored as given, and the flag marks the result as not
            // cancelled.
            return new PickWorkspaceResult(workspace, false);
        }

        /// <summary>
        /// true if the operation has been cancelled; otherwise false.
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// The selected workspace.
        /// </summary>
        public IHostedTeamworkWorkspace Workspace { get; private set; }

        /// <summary>
        /// This is private so that callers go through Canceled or Successful and cannot make an
        /// inconsistent result.
        /// </summary>
        private PickWorkspaceResult(IHostedTeamworkWorkspace workspace, bool isCancelled)
        {
            this.Workspace = workspace;
            this.IsCancelled = isCancelled;
        }
    }
}
