/*
 * Holds the repository that ChangeStatusToCloudRepositoryAction validates, marks as the cloud
 * folder and returns in its result.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Repositories
{
    internal class ChangeStatusToCloudRepositoryActionParams
    {
        public ChangeStatusToCloudRepositoryActionParams(Repository repository)
        {
            Repository = repository;
        }

        public Repository Repository { get; private set; }
    }
}
