namespace Connecter.DataAccess
{
    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines write operations on <see cref="CustomPropertyInstanceEntity"/>.
    /// </summary>
    public interface ICustomPropertyInstancesDataProvider : IReadOnlyCustomPropertyInstancesDataProvider
    {
        /// <summary>
        /// Adds a custom property instance entity.
        /// </summary>
        void Add(CustomPropertyInstanceEntity entity);

        /// <summary>
        /// Deletes a custom property instance entity.
        /// </summary>
        void Delete(CustomPropertyInstanceEntity entity);
    }
}
