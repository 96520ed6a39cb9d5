/*
 * Holds a repository's current directory and the directory it is to be renamed to, both set once
 * by the constructor and read-only from outside.
 */
namespace Connecter.Model
{
    using Connecter.IO;

    internal class RenameOperationInfo
    {
        public DirectoryPath RepositoryPath { get; private set; }

        public DirectoryPath NewRepositoryPath { get; private set; }

        public RenameOperationInfo(DirectoryPath repositoryPath, DirectoryPath newRepositoryPath)
        {
            this.RepositoryPath = repositoryPath;
            this.NewRepositoryPath = newRepositoryPath;
        }
    }
}
