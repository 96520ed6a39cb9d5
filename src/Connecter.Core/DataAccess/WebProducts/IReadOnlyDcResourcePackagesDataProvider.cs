/*
 * Declares a read-only provider that returns all packages of its entity type.
 */
using System.Collections.Generic;

namespace Connecter.DataAccess.WebProducts
{
    public interface IReadOnlyDcResourcePackagesDataProvider<TEntity> : IReadOnlyDataProvider
    {
        IEnumerable<TEntity> GetAll();
    }
}
