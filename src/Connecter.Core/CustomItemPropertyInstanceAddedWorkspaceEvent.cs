/*
 * Carries the data of a workspace event recorded when an item gets a custom property instance
 * holding its own non-shared value, including the item, definition and instance identifiers.
 */
namespace Connecter
{
  public class CustomItemPropertyInstanceAddedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string ItemGuid { get; set; }
    public string DefinitionGuid { get; set; }
    public string Value { get; set; }

    public CustomItemPropertyInstanceAddedWorkspaceEvent() { }

    public CustomItemPropertyInstanceAddedWorkspaceEvent(string guid, string itemGuid, string definitionGuid, string value)
    {
      Guid = guid;
      ItemGuid = itemGuid;
      DefinitionGuid = definitionGuid;
      Value = value;
    }
  }
}
