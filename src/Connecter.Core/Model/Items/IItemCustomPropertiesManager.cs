/*
 * Manages custom property definitions and their values on items. Plain definitions carry a name
 * and a type; shared ones also carry a list of values and are later edited through change records.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
  public interface IItemCustomPropertiesManager
  {
    /// <summary>
    /// Three separate flags cover overall availability, managing definitions, and editing the
    /// properties on items.
    /// </summary>
    bool IsAvailable { get; }

    bool HasPermissionsToManageDefinitions { get; }

    bool HasPermissionsToManageItemProperties { get; }

    Task LoadCustomPropertiesAsync();

    Task<ICustomPropertyDefinition> AddCustomPropertyDefinitionAsync( string name, CustomPropertyType type );

    Task RenameCustomPropertyDefinitionAsync( ICustomPropertyDefinition definition, string name );

    /// <summary>
    /// A shared definition is created with an initial list of values passed as objects.
    /// </summary>
    Task<ISharedCustomPropertyDefinition> AddSharedCustomPropertyDefinitionAsync( string name, CustomPropertyType type, IEnumerable<object> values );

    /// <summary>
    /// Edits a shared definition through a sequence of CustomPropertyDefinitionChange records
    /// instead of a new value list.
    /// </summary>
    Task UpdateSharedCustomPropertyDefinitionAsync( ISharedCustomPropertyDefinition definition, IEnumerable<CustomPropertyDefinitionChange> changes );

    Task DeleteCustomPropertyDefinitionAsync( ICustomPropertyDefinition customPropertyDefinition );

    /// <summary>
    /// The value parameter defaults to null when omitted.
    /// </summary>
    Task AddCustomPropertyToItemsAsync( IEnumerable<IBaseItem> items, ICustomPropertyDefinition definition, object value = null );

    /// <summary>
    /// Takes only items, with no definition or instance, unlike RemoveCustomPropertyFromItemAsync,
    /// which names one instance on one item.
    /// </summary>
    Task RemoveCustomPropertiesFromItemsAsync( IEnumerable<IBaseItem> items );

    Task RemoveCustomPropertyFromItemAsync( IBaseItem item, ICustomPropertyInstance propertyInstance );

    Task SetCustomPropertyValueAsync( ICustomPropertyInstance customProperty, object value );
  }
}
