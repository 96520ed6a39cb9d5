/*
 * Read contract for item collections, fetched one by ID, several from a sequence of IDs, or all at
 * once.
 */
namespace Connecter.DataAccess
{
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines read operations on <see cref="ItemCollectionEntity"/>.
    /// </summary>
    public interface IReadOnlyItemsCollectionsDataProvider : IReadOnlyDataProvider
    {
        ItemCollectionEntity GetByID(long id);

        IEnumerable<ItemCollectionEntity> GetByIDs(IEnumerable<long> id);

        IEnumerable<ItemCollectionEntity> GetAll();
    }
}
