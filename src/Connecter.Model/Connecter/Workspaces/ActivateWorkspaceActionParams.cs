/*
 * Carries the workspace to activate and the hosted user into ActivateWorkspaceAction's
 * constructor; both are set once and cannot be changed from outside.
 */
using Connecter.Teamwork;

namespace Connecter.Workspaces
{
    internal class ActivateWorkspaceActionParams
    {
        public IWorkspace Workspace { get; private set; }
        public IHostedTeamworkWorkspaceUser HostedWorkspaceUser { get; private set; }

        public ActivateWorkspaceActionParams(IWorkspace workspace, IHostedTeamworkWorkspaceUser hostedWorkspaceUser)
        {
            Workspace = workspace;
            HostedWorkspaceUser = hostedWorkspaceUser;
        }
    }
}
