/*
 * Carries a workspace event describing a removed custom property definition with its Guid, name,
 * definition type and property type.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter
{
  public class CustomPropertyDefinitionRemovedWorkspaceEvent : IWorkspaceEvent
  {
    /// <summary>
    /// Snapshots the definition's fields at call time, so call it before the entity is changed or
    /// discarded if the event must describe the definition as it was.
    /// </summary>
    public static CustomPropertyDefinitionRemovedWorkspaceEvent ForDefinition(CustomPropertyDefinitionEntity definition)
    {
      return new CustomPropertyDefinitionRemovedWorkspaceEvent(definition.Guid, definition.Name, definition.Type, definition.PropertyType);
    }

    public string Guid { get; set; }
    public string Name { get; set; }
    public CustomPropertyDefinitionType Type { get; set; }
    public CustomPropertyType PropertyType { get; set; }
    
    public CustomPropertyDefinitionRemovedWorkspaceEvent() { }

    public CustomPropertyDefinitionRemovedWorkspaceEvent(string guid, string name, CustomPropertyDefinitionType type, CustomPropertyType propertyType)
    {
      Guid = guid;
      Name = name;
      Type = type;
      PropertyType = propertyType;
    }
  }
}
