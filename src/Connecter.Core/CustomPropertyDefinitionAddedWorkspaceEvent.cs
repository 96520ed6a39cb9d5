/*
 * Carries a workspace event describing a newly added custom property definition: its Guid, name,
 * definition type and property type.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter
{
  public class CustomPropertyDefinitionAddedWorkspaceEvent : IWorkspaceEvent
  {
    /// <summary>
    /// Copies the four descriptive fields from the entity, so the event stays a plain snapshot with
    /// no reference back to the entity; the definition's values are not included.
    /// </summary>
    public static CustomPropertyDefinitionAddedWorkspaceEvent ForDefinition(CustomPropertyDefinitionEntity definition)
    {
      return new CustomPropertyDefinitionAddedWorkspaceEvent(definition.Guid, definition.Name, definition.Type, definition.PropertyType);
    }

    public string Guid { get; set; }
    public string Name { get; set; }
    public CustomPropertyDefinitionType Type { get; set; }
    public CustomPropertyType PropertyType { get; set; }

    public CustomPropertyDefinitionAddedWorkspaceEvent() { }

    public CustomPropertyDefinitionAddedWorkspaceEvent(string guid, string name, CustomPropertyDefinitionType type, CustomPropertyType propertyType)
    {
      Guid = guid;
      Name = name;
      Type = type;
      PropertyType = propertyType;
    }
  }
}
