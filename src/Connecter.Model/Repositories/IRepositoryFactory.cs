/*
 * Factory that gets or creates a Repository for a directory path; the root variant also takes a
 * cloud-folder flag, and both take load options.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    public interface IRepositoryFactory
    {
        Repository GetOrCreateRootRepository(DirectoryPath repositoryPath, bool isCloudFolder, RepositoryLoadOptions loadOptions);

        Repository GetOrCreateRepository(DirectoryPath repositoryPath, RepositoryLoadOptions loadOptions);
    }
}
