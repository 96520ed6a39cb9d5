namespace Connecter.DataAccess
{
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines write operations on <see cref="ItemCollectionGroupEntity"/>.
    /// </summary>
    public interface IItemsCollectionGroupsDataProvider : IReadOnlyItemsCollectionGroupsDataProvider
    {
        /// <summary>
        /// Adds a collection group entity.
        /// </summary>
        void Add(ItemCollectionGroupEntity entity);

        /// <summary>
        /// Deletes a collection group entity.
        /// </summary>
        void Delete(ItemCollectionGroupEntity entity);
    }
}
