/*
 * An immutable message carrying one workspace, fixed at construction.
 */
namespace Connecter.Messaging
{
	public sealed class ActivateWorkspaceMessage
	{
		public IWorkspace Workspace { get; private set; }
		public ActivateWorkspaceMessage(IWorkspace workspace)
		{
			this.Workspace = workspace;
		}
	}
}
