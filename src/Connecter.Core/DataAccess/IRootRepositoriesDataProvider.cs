/*
 * Adds insertion and single or batch deletion of RepositoryEntity records to the read-only root
 * repository provider.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    public interface IRootRepositoriesDataProvider : IReadOnlyRootRepositoriesDataProvider
    {
        void Add(RepositoryEntity entity);

        void Delete(RepositoryEntity entity);
        void Delete(IEnumerable<RepositoryEntity> entities);
    }
}
