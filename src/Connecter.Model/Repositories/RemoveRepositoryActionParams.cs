/*
 * Carries the repository to remove, fixed at construction and read once by RemoveRepositoryAction.
 */
using Connecter.Model.BusinessObjects;


namespace Connecter.Model.Repositories
{
    internal class RemoveRepositoryActionParams
    {
        public RemoveRepositoryActionParams(Repository repository)
        {
            this.Repository = repository;
        }

        public Repository Repository { get; private set; }
    }
}
