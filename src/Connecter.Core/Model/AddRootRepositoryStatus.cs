/*
 * Result codes for adding a root repository, with Successful as the zero value.
 */
namespace Connecter.Model
{
    public enum AddRootRepositoryStatus
    {
	    Successful,
		RepositoryAlreadyExists,
	    RepositoryDoesntExistInFS,
	    OnlyOneCloudFolderCanBeAdded
    }
}
