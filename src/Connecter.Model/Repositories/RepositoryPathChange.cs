/*
 * Immutable record of a repository moving from one directory to another. It keeps both the old and
 * the new path, and private setters fix them at construction.
 */
using Connecter.IO;

namespace Connecter.Model.Repositories
{
    public class RepositoryPathChange
    {
        public DirectoryPath NewRepositoryPath { get; private set; }
        public DirectoryPath OldRepositoryPath { get; private set; }

        //---------------------------------------------------------------------------------------------------------------------
        // Constructors
        //---------------------------------------------------------------------------------------------------------------------

        public RepositoryPathChange(DirectoryPath oldDirectoryPath,  DirectoryPath newRepositoryPath)
        {
            this.OldRepositoryPath = oldDirectoryPath;
            this.NewRepositoryPath = newRepositoryPath;
        }
    }
}
