/*
 * Write contract for custom property definitions: it adds and deletes definitions and deletes
 * single definition values.
 */
namespace Connecter.DataAccess
{
    using Connecter.Model.BusinessObjects;

    public interface ICustomPropertyDefinitionsDataProvider :
        IReadOnlyCustomPropertyDefinitionsDataProvider
    {
        void Add(CustomPropertyDefinitionEntity entity);

        void Delete(CustomPropertyDefinitionEntity entity);

        void DeleteValue(CustomPropertyDefinitionValueEntity valueEntity);
    }
}
