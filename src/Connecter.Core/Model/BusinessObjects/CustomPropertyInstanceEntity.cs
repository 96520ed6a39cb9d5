/*
 * Links an item to a custom property definition and holds either a non-shared string value or the
 * ID of a shared value, never both. Create decides between the two from
 * CustomPropertyInstanceEntityValue and records the matching "added" event; PrepareForDeletion
 * records the matching "removed" event, and the update methods record change events only when
 * something actually changes. The event type is always chosen from whether
 * SharedCustomPropertyValueID has a value.
 */
using Connecter.Model.BusinessObjects;
using System;

namespace Connecter.Model.BusinessObjects
{
    public class CustomPropertyInstanceEntity : WorkspaceEntityBase { 
        /// <summary>
        /// When value.SharedValueID is set, propertyDefinition must implement
        /// ISharedCustomPropertyDefinition and contain that value ID, because both the cast result
        /// and the looked-up value are dereferenced.
        /// </summary>
        public static CustomPropertyInstanceEntity Create(IBaseItem item, ICustomPropertyDefinition propertyDefinition, CustomPropertyInstanceEntityValue value)
    {
      // Starts with a null value; exactly one of the two initializers below fills it in.
      var entity = new CustomPropertyInstanceEntity(item.ID, propertyDefinition.ID, null);
      if (value.SharedValueID.HasValue)
      {
        var definition = propertyDefinition as ISharedCustomPropertyDefinition;
        // The shared branch is tried first, so if both fields of value are filled, NonSharedValue
        // is ignored.
        entity.InitializeSharedValue(value.SharedValueID.Value);
        var sharedValue = definition.GetValueByID(value.SharedValueID.Value);
        entity.AddEvent(new SharedCustomItemPropertyInstanceAddedWorkspaceEvent(entity.Guid, item.Guid.ToString(), propertyDefinition.Guid.ToString(), sharedValue.Guid.ToString()));
      }
      else
      {
        entity.InitializeValue(value.NonSharedValue);
        // Reads entity.Value after InitializeValue, so the event carries the stored non-shared
        // string.
        entity.AddEvent(new CustomItemPropertyInstanceAddedWorkspaceEvent(entity.Guid, item.Guid.ToString(), propertyDefinition.Guid.ToString(), entity.Value));
      }

      return entity;
    }

    public long ID { get; private set; }
    public string Guid { get; private set; }
    public long ItemID { get; private set; }
    public long CustomPropertyDefinitionID { get; private set; }
    public long? SharedCustomPropertyValueID { get; private set; }
    public string Value { get; private set; }

    private CustomPropertyInstanceEntity() { }

    private CustomPropertyInstanceEntity(long itemID, long customPropertyDefinitionID, string value)
    {
      ItemID = itemID;
      CustomPropertyDefinitionID = customPropertyDefinitionID;
      Value = value;
      Guid = GuidGenerator.NewStringGuid();
    }

    private void InitializeValue(string value)
    {
      Value = value;
    }

    private void InitializeSharedValue(long valueID)
    {
      // Clears any string value so a shared instance never holds both a string and a shared value
      // ID.
      Value = null;
      SharedCustomPropertyValueID = valueID;
    }

    /// <summary>
    /// Records the event only; removing the entity from storage is left to the caller. The item and
    /// definition supply the Guids the event needs.
    /// </summary>
    public void PrepareForDeletion(IBaseItem item, ICustomPropertyDefinition propertyDefinition)
    {
      if (SharedCustomPropertyValueID.HasValue)
      {
        AddEvent(new SharedCustomItemPropertyInstanceRemovedWorkspaceEvent(this.Guid, item.Guid.ToString(), propertyDefinition.Guid.ToString()));
      }
      else
      {
        AddEvent(new CustomItemPropertyInstanceRemovedWorkspaceEvent(this.Guid, item.Guid.ToString(), propertyDefinition.Guid.ToString()));
      }
    }

    public void UpdateValue(string newValue)
    {
      // Returns early on an equal value (ordinal comparison), so repeated updates record no event.
      if (string.Equals(Value, newValue)) { return; }

      var oldValue = Value;
      Value = newValue;
      AddEvent(new CustomItemPropertyInstanceValueUpdatedWorkspaceEvent(Guid, oldValue, newValue));
    }

    /// <summary>
    /// Only valid for a shared instance: reading .Value throws InvalidOperationException when
    /// SharedCustomPropertyValueID is null. Choosing the same shared value ID again records no
    /// event.
    /// </summary>
    public void UpdateSharedValue(ISharedCustomPropertyValue newSharedValue)
    {
      if (SharedCustomPropertyValueID.Value != newSharedValue.ID)
      {
        Value = null;
        SharedCustomPropertyValueID = newSharedValue.ID;
        AddEvent(new CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent(Guid, newSharedValue.Guid.ToString()));
      }
    } 
  }
    /// <summary>
    /// Input to Create; when SharedValueID has a value it takes precedence and NonSharedValue is
    /// ignored.
    /// </summary>
    public class CustomPropertyInstanceEntityValue
    {
        public string NonSharedValue { get; set; }
        public long? SharedValueID { get; set; }
    }

}
