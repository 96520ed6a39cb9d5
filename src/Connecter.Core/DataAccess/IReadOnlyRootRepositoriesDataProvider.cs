/*
 * Declares read-only queries over root repository entities, keyed by directory path or by an
 * expression predicate. It includes a lookup of subrepositories under a path.
 */
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess
{
    public interface IReadOnlyRootRepositoriesDataProvider : IReadOnlyDataProvider
    {
        IEnumerable<RepositoryEntity> GetAll();
        RepositoryEntity FindByPath(DirectoryPath path);
        IEnumerable<RepositoryEntity> FindSubrepositoriesOf(DirectoryPath path);
        bool ExistsWithPath(DirectoryPath path);
        bool Exists(Expression<Func<RepositoryEntity, bool>> where);
    }
}
