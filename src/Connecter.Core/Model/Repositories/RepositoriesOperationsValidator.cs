/*
 * Decides whether a repository directory may be moved under a destination. It rejects three cases:
 * the same path, a source already directly inside the destination, and a source that IsParentOf
 * reports as parent of the destination.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    public static class RepositoriesOperationsValidator
    {
        public static bool CanMoveRepository(DirectoryPath source, DirectoryPath destination)
        {
            if (source == destination)
            {
                return false;
            }

            // For example, moving a/b into a is rejected because b already sits directly in a, so
            // the move would change nothing.
            if (source.IsDirectSubdirectoryOf(destination))
            {
                return false;
            }

            // Rejects moving a directory into a path below itself, such as a into a/b.
            if (source.IsParentOf(destination))
            {
                return false;
            }

            return true;
        }
    }
}
