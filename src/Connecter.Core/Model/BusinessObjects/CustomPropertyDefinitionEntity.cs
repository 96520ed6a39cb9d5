/*
 * Models a custom property definition that either owns a list of predefined shared values or has
 * none (non-shared), and records workspace events when it is renamed or its values change. Values
 * passed in as objects are turned into strings through the definition's PropertyType before being
 * wrapped in value entities that point back to this definition. Creation goes through the two
 * factory methods; the parameterless constructor is left for materialization and leaves the value
 * list unset until first read.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
  public class CustomPropertyDefinitionEntity : WorkspaceEntityBase
  {
    /// <summary>
    /// Each supplied object becomes a value entity, serialized through propertyType; creation
    /// itself records no event.
    /// </summary>
    public static CustomPropertyDefinitionEntity CreateSharedDefinition(string name, CustomPropertyType propertyType, IEnumerable<object> values)
    {
      return new CustomPropertyDefinitionEntity(name, CustomPropertyDefinitionType.Shared, propertyType, values);
    }

    /// <summary>
    /// A non-shared definition starts with an empty value list, since each property instance then
    /// stores its own value.
    /// </summary>
    public static CustomPropertyDefinitionEntity CreateNonSharedDefinition(string name, CustomPropertyType propertyType)
    {
      return new CustomPropertyDefinitionEntity(name, CustomPropertyDefinitionType.NonShared, propertyType, Enumerable.Empty<object>());
    }

    /// <summary>
    /// Stays null for instances built by the parameterless constructor until Values is first read.
    /// </summary>
    private List<CustomPropertyDefinitionValueEntity> mValues;

    public long ID { get; private set; }
    public string Guid { get; private set; }
    public string Name { get; private set; }
    public CustomPropertyDefinitionType Type { get; private set; }
    public CustomPropertyType PropertyType { get; private set; }
    /// <summary>
    /// Creates the list on first access, so callers never see null even for entities materialized
    /// without values.
    /// </summary>
    public IList<CustomPropertyDefinitionValueEntity> Values
    {
      get
      {
        if (mValues == null)
        {
          mValues = new List<CustomPropertyDefinitionValueEntity>();
        }

        return mValues;
      }
    }
    
    private CustomPropertyDefinitionEntity() { }

    private CustomPropertyDefinitionEntity(string name, CustomPropertyDefinitionType type, CustomPropertyType propertyType, IEnumerable<object> values)
    {
      Name = name;
      Type = type;
      PropertyType = propertyType;
      Guid = GuidGenerator.NewStringGuid();
      // Must run after PropertyType is assigned, because CreateValueEntity serializes each value
      // through PropertyType.
      mValues = values.Select(v => CreateValueEntity(v)).ToList();
    }

    public void Rename(string newName)
    {
      // Uses ordinal comparison; an unchanged name returns early, so no rename event is recorded.
      if (string.Equals(Name, newName)) { return; }

      var oldName = Name;
      Name = newName;
      AddEvent(new CustomPropertyDefinitionRenamedWorkspaceEvent(Guid, oldName, newName));
    }

    public CustomPropertyDefinitionValueEntity AddNewValue(object value)
    {
      var valueEntity = CreateValueEntity(value);
      Values.Add(valueEntity);
      AddEvent(new SharedCustomPropertyValueAddedWorkspaceEvent(valueEntity.Guid, Guid, valueEntity.Value));
      return valueEntity;
    }

    public void RemoveValue(CustomPropertyDefinitionValueEntity valueEntity)
    {
      // The event is recorded before the value is detached, while valueEntity.Guid and this
      // definition's Guid are both available.
      AddEvent(new SharedCustomPropertyValueRemovedWorkspaceEvent(valueEntity.Guid, Guid));
      Values.Remove(valueEntity);
      // Clears the back-reference; a later ChangeValue on the removed entity would then
      // dereference a null Definition.
      valueEntity.Definition = null;
    }

    private CustomPropertyDefinitionValueEntity CreateValueEntity(object value)
    {
      return new CustomPropertyDefinitionValueEntity(this, PropertyType.SerializeValueToString(value));
    }
  }
}
