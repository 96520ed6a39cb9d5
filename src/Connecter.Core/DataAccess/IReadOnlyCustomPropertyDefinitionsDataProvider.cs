/*
 * Read contract for custom property definitions, looked up by database ID, by Guid, or all at
 * once.
 */
namespace Connecter.DataAccess
{
    using System;
    using System.Collections.Generic;

    using Connecter.Model.BusinessObjects;

    public interface IReadOnlyCustomPropertyDefinitionsDataProvider :
        IReadOnlyDataProvider
    {
        CustomPropertyDefinitionEntity GetByID(long ID);

        CustomPropertyDefinitionEntity GetByGuid(Guid guid);

        IEnumerable<CustomPropertyDefinitionEntity> GetAll();
    }
}
