/*
 * Declares a read-only provider over a class entity type that also lists ProductPhisicalFileInfo
 * records for one user ID.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects.WebProducts;

namespace Connecter.DataAccess.WebProducts
{
    public interface IReadOnlyDcWebPhysicalFilesDataProvider<TEntity> : IReadOnlyDataProvider<TEntity>
        where TEntity : class
    {
        IEnumerable<ProductPhisicalFileInfo> GetPhysicalFileInfosForUser(long userID);
    }
}
