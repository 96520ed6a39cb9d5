/*
 * Holds the two inputs for adding a root repository to the workspace: its directory path and
 * whether it is a cloud folder; both are fixed at construction.
 */
namespace Connecter.DataAccess.Actions
{
    internal class AddRootRepositoryToWorkspaceActionParams
    {
        public bool                    IsCloudFolder               { get; private set; }
        public Connecter.IO.DirectoryPath RepositoryPath { get; private set; }

        public AddRootRepositoryToWorkspaceActionParams(Connecter.IO.DirectoryPath repositoryPath, bool isCloudFolder)
        {
            RepositoryPath        = repositoryPath;
            IsCloudFolder         = isCloudFolder;
        }
    }
}
