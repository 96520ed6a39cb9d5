/*
 * Carries the inputs for relocating a repository: the repository object and its new directory
 * path, both fixed at construction and read by RelocateRepositoryAction.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;


namespace Connecter.Model.Repositories
{
    internal class RelocateRepositoryActionParams
    {
        public RelocateRepositoryActionParams(Repository repository, DirectoryPath newRepositoryPath)
        {
            this.Repository = repository;
            this.NewRepositoryPath = newRepositoryPath;
        }

        public Repository Repository { get; private set; }

        public DirectoryPath NewRepositoryPath { get; private set; }
    }
}
