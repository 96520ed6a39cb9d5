/*
 * Carries the workspace to activate, set once in the constructor and read-only afterwards.
 */
namespace Connecter.Messaging
{
    public sealed class ActivateWorkspaceMessage
    {
        public IWorkspace Workspace { get; private set; }

        public ActivateWorkspaceMessage(IWorkspace workspace)
        {
            Workspace = workspace;
        }
    }
}
