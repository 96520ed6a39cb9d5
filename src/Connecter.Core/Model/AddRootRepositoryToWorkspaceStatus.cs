/*
 * Result of adding a root repository to a workspace: success or duplicate.
 */
namespace Connecter.Model
{
    public enum AddRootRepositoryToWorkspaceStatus
    {
	    Successful,
		RepositoryAlreadyExists
    }
}
