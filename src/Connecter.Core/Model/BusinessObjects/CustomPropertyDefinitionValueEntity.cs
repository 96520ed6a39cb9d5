/*
 * Represents one predefined shared value of a custom property definition, stored as a serialized
 * string with its own Guid and a reference to the owning definition.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.BusinessObjects
{
  public class CustomPropertyDefinitionValueEntity : WorkspaceEntityBase
  {
    public long ID { get; private set; }
    public string Guid { get; private set; }
    public CustomPropertyDefinitionEntity Definition { get; set; }
    public string Value { get; private set; }

    private CustomPropertyDefinitionValueEntity() { }

    public CustomPropertyDefinitionValueEntity(CustomPropertyDefinitionEntity definition, string value)
    {
      Definition = definition;
      Value = value;
      Guid = GuidGenerator.NewStringGuid();
    }

    /// <summary>
    /// An equal value (ordinal comparison) returns without recording an event; otherwise Definition
    /// must be set, because the event includes the definition's Guid.
    /// </summary>
    public void ChangeValue(string newValue)
    {
      if (string.Equals(newValue, Value)) { return; }

      var oldValue = Value;
      Value = newValue;
      AddEvent(new SharedCustomPropertyValueUpdatedWorkspaceEvent(Guid, Definition.Guid, oldValue, Value));
    }
  }
}
