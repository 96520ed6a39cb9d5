/*
 * Read contract for custom property instances: all of them, one by ID or Guid, those attached to
 * an item ID, and those referencing one shared value.
 */
namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    /// <summary>
    /// Defines read operations on <see cref="CustomPropertyInstanceEntity"/>.
    /// </summary>
    public interface IReadOnlyCustomPropertyInstancesDataProvider : IReadOnlyDataProvider
    {
        IEnumerable<CustomPropertyInstanceEntity> GetAll();

        CustomPropertyInstanceEntity GetByID(long ID);

        CustomPropertyInstanceEntity GetByGuid(Guid guid);

        IEnumerable<CustomPropertyInstanceEntity> GetPropertiesForItemByID(long itemID);

        IEnumerable<CustomPropertyInstanceEntity> GetInstancesWithSharedValue(ISharedCustomPropertyValue value);
    }
}
