namespace Connecter.DataAccess
{
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Write operations on item versions.
    /// </summary>
    public interface IItemVersionsDataProvider : IReadOnlyItemVersionsDataProvider
    {
        /// <summary>
        /// Adds a version entity.
        /// </summary>
        void Add(VersionEntity version);

        /// <summary>
        /// Deletes every version of the item with this database ID.
        /// </summary>
        void DeleteVersionsForItem(long itemID);

        /// <summary>
        /// Deletes all versions associated with an item that is considered
        /// deleted, without any knowledge of its ID.
        /// </summary>
        /// <param name="itemGuid">The <see cref="System.Guid"/> of the item.</param>
        void DeleteVersionsForItem(System.Guid itemGuid);

        /// <summary>
        /// Deletes a version status.
        /// </summary>
        /// <param name="statusEntity">The version status to delete.</param>
        void Delete(VersionStatusEntity statusEntity);

        /// <summary>
        /// Deletes a version variant.
        /// </summary>
        /// <param name="variantEntity">The version variant to delete.</param>
        void Delete(VersionVariantEntity variantEntity);
    }
}
