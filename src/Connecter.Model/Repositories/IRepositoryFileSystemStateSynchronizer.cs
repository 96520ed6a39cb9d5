/*
 * Synchronizes a repository's state with the file system, using the given sync options.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    internal interface IRepositoryFileSystemStateSynchronizer
    {   
        void SynchRepositoryWithFS(IRepository repository, RepositorySyncOptions options);
    }
}
