using Connecter.IO;

namespace Connecter.Model.Repositories
{
    /// <summary>
    /// Params for creating new repository in FS
    /// </summary>
    class CreateNewRepositoryInFSActionParams
    {
        /// <summary>
        /// Path of the new repository
        /// </summary>
        public DirectoryPath RepositoryPath { get; private set; }

        /// <summary>
        /// Holds only the full path of the folder to create; its parent is taken from this path.
        /// </summary>
        public CreateNewRepositoryInFSActionParams(DirectoryPath repositoryPath)
        {
            RepositoryPath = repositoryPath;
        }
    }
}
