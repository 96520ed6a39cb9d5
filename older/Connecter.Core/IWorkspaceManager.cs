/*
 * Manager for one WorkspaceType with an activation priority; the Try methods report success as a
 * bool and give the workspace through an out parameter.
 */
namespace Connecter
{
	public interface IWorkspaceManager
	{
	    WorkspaceType WorkspaceType { get; }

	    double ActivationOrderingPriority { get; }

	    void Initialize();

		bool HasLastUsedWorkspace();

		bool HasConnectionsToWorkspaces();

        bool TryGetStartupWorkspace(out IWorkspace workspace);

        bool TryActivateStartupWorkspace(out IWorkspace workspace);
	}
}
