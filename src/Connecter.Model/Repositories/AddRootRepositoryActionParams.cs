/*
 * Carries the inputs for adding a root repository: a directory path and whether it is a cloud
 * folder. Which factory method builds it fixes the flag.
 */
using Connecter.IO;

namespace Connecter.Model.Repositories
{
    internal class AddRootRepositoryActionParams
    {
        /// <summary>
        /// Private, so the cloud flag is set only through ForRepository (false) or
        /// ForCloudRepository (true).
        /// </summary>
        private AddRootRepositoryActionParams(DirectoryPath repositoryPath, bool isCloudFolder)
        {
            IsCloudFolder = isCloudFolder;
            RepositoryPath = repositoryPath;
        }

        public static AddRootRepositoryActionParams ForRepository(DirectoryPath repositoryPath)
        {
            return new AddRootRepositoryActionParams(repositoryPath, false);
        }

        public static AddRootRepositoryActionParams ForCloudRepository(DirectoryPath repositoryPath)
        {
            return new AddRootRepositoryActionParams(repositoryPath, true);
        }

        public bool IsCloudFolder { get; private set; }

        public DirectoryPath RepositoryPath { get; private set; }
    }
}
