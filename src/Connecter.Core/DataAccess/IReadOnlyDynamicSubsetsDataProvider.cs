namespace Connecter.DataAccess
{
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines read operations on <see cref="DynamicSubsetEntity"/>.
    /// </summary>
    public interface IReadOnlyDynamicSubsetsDataProvider : IReadOnlyDataProvider, IDataProvider
    {
        /// <summary>
        /// Looks up a subset by database ID.
        /// </summary>
        DynamicSubsetEntity GetByID(long id);

        /// <summary>
        /// Returns every subset.
        /// </summary>
        IEnumerable<DynamicSubsetEntity> GetAll();
    }
}
