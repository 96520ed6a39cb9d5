/*
 * Carries the single path of the repository that DeleteRepositoryWorkspaceAction removes.
 */
using Connecter.IO;

namespace Connecter.DataAccess.Actions
{
        internal class DeleteRepositoryWorkspaceActionParams
        {
                public DirectoryPath RepositoryPath { get; private set; }

                public DeleteRepositoryWorkspaceActionParams(DirectoryPath directoryPath) { RepositoryPath = directoryPath; }
        }
}
