/*
 * Carries the current repository path and the path it should be moved to, both set once in the
 * constructor, for ChangeRepositoryPathInWorkspaceAction.
 */
using Connecter.IO;

namespace Connecter.DataAccess.Actions
{
        internal class ChangeRepositoryPathInWorkspaceActionParams
        {
                public DirectoryPath RepositoryPath { get; private set; }
                public DirectoryPath NewRepositoryPath { get; private set; }

                public ChangeRepositoryPathInWorkspaceActionParams(DirectoryPath repositoryPath, DirectoryPath newRepositoryPath)
                {
                        RepositoryPath     = repositoryPath;
                        NewRepositoryPath = newRepositoryPath; 
                }
        }
}
