/*
 * Holds the outcome of choosing one hosted workspace; the private constructor limits creation to
 * the two factories, and Canceled always carries a null Workspace.
 */
using Connecter.Teamwork;

namespace Connecter.Workspaces
{
    internal class PickWorkspaceResult
    {
        public bool IsCancelled { get; private set; }
        public IHostedTeamworkWorkspace Workspace { get; private set; }

        public static PickWorkspaceResult Canceled()
        {
            return new PickWorkspaceResult(null, true);
        }

        /// <summary>
        /// The workspace is not checked for null, so callers should test IsCancelled to detect a
        /// cancellation.
        /// </summary>
        public static PickWorkspaceResult Successful(IHostedTeamworkWorkspace workspace)
        {
            return new PickWorkspaceResult(workspace, false);
        }

        private PickWorkspaceResult(IHostedTeamworkWorkspace workspace, bool isCancelled)
        {
            Workspace = workspace;
            IsCancelled = isCancelled;
        }
    }

}
