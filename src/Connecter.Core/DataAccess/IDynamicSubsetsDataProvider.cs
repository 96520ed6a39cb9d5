namespace Connecter.DataAccess
{
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines write operations on <see cref="DynamicSubsetEntity"/>.
    /// </summary>
    public interface IDynamicSubsetsDataProvider : IReadOnlyDynamicSubsetsDataProvider
    {
        /// <summary>
        /// Adds a dynamic subset entity.
        /// </summary>
        void Add(DynamicSubsetEntity entity);

        /// <summary>
        /// Deletes a dynamic subset entity.
        /// </summary>
        void Delete(DynamicSubsetEntity entity);
    }
}
