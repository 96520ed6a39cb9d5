/*
 * Extension queries over a root-repositories container: whether it covers paths, whether it holds
 * a repository, and lookup by directory. File paths are tested through their directory. Path
 * containment looks only at the container's direct entries, while membership and lookup search the
 * whole tree through DescendantsAndSelf.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class IRootRepositoriesContainerExtensions
    {
        public static bool ContainsPath(this IRootRepositoriesContainer container, FilePath filePath)
        {
            return container.ContainsPath(filePath.DirectoryPath);
        }

        public static bool ContainsAllPaths(this IRootRepositoriesContainer container, IEnumerable<FilePath> filePaths)
        {
            // An empty sequence yields true, because All holds vacuously.
            return filePaths.All(p => container.ContainsPath(p));
        }

        public static bool ContainsPath(this IRootRepositoriesContainer container, DirectoryPath directoryPath)
        {
            // Covered when the directory equals an entry's path or IsSubdirectoryOf reports it
            // below that path; for example, a/b/c is covered by an entry at a/b.
            return container.Any(r => r.DirectoryPath == directoryPath || directoryPath.IsSubdirectoryOf(r.DirectoryPath));
        }

        public static bool ContainsRepository(this IRootRepositoriesContainer container, IRepository repository)
        {
            return container.DescendantsAndSelf().Contains(repository);
        }

        public static IRepository FindByPath(this IRootRepositoriesContainer container, DirectoryPath directoryPath)
        {
            // Needs an exact path match and returns null when no repository in the tree has it; a
            // subdirectory of a repository does not match.
            return container.DescendantsAndSelf().FirstOrDefault(r => r.DirectoryPath == directoryPath);
        }
    }
}
