/*
 * Looks up repository entities in the main database by directory path, passing each query to
 * RepositoriesQueryUtils with this provider as the data source. The PartCreationPolicy makes the
 * container share one instance, exported under both the writable and the read-only provider
 * interfaces.
 */
namespace Connecter.Personal.DataAccess
{
    using Connecter.DataAccess;
    using Connecter.IO;
    using Connecter.Model.Personal;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Finding and existence checks go through RepositoriesQueryUtils, so path matching rules are
    /// the same as elsewhere.
    /// </summary>
    [Export(typeof(IRootRepositoriesDataProvider))]
    [Export(typeof(IReadOnlyRootRepositoriesDataProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RootRepositoriesDataProvider : MainDatabaseDataProviderBase<RepositoryEntity>, IRootRepositoriesDataProvider
    {
        public RepositoryEntity FindByPath(DirectoryPath path)
        {
            // Passing this instance lets the helper read entities through this provider.
            return RepositoriesQueryUtils.GetEntityByFullPath(this, path);
        }

        public IEnumerable<RepositoryEntity> FindSubrepositoriesOf(DirectoryPath path)
        {
            // The helper builds the returned sequence, including its ordering and evaluation.
            return RepositoriesQueryUtils.FindSubrepositoriesOf(this, path);
        }

        public bool ExistsWithPath(DirectoryPath path)
        {
            return RepositoriesQueryUtils.ExistsEntityWithPath(this, path);
        }
    }
}
