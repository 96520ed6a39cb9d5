namespace Connecter.DataAccess
{
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines read operations on <see cref="ItemCollectionGroupEntity"/>.
    /// </summary>
    public interface IReadOnlyItemsCollectionGroupsDataProvider : IReadOnlyDataProvider
    {
        /// <summary>
        /// Looks up a group by database ID.
        /// </summary>
        ItemCollectionGroupEntity GetByID(long id);

        /// <summary>
        /// Returns every collection group.
        /// </summary>
        IEnumerable<ItemCollectionGroupEntity> GetAll();
    }
}
