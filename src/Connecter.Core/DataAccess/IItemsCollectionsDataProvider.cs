namespace Connecter.DataAccess
{
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines write operations on <see cref="ItemCollectionEntity"/>.
    /// </summary>
    public interface IItemsCollectionsDataProvider : IReadOnlyItemsCollectionsDataProvider
    {
        /// <summary>
        /// Adds a collection entity.
        /// </summary>
        void Add(ItemCollectionEntity entity);

        /// <summary>
        /// Deletes a collection entity.
        /// </summary>
        void Delete(ItemCollectionEntity entity);
    }
}
