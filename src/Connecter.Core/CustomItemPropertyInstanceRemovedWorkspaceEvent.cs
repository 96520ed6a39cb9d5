/*
 * Carries the identifiers of a workspace event recorded when a custom property instance with a
 * non-shared value is removed from an item.
 */
namespace Connecter
{
  public class CustomItemPropertyInstanceRemovedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string ItemGuid { get; set; }
    public string DefinitionGuid { get; set; }

    public CustomItemPropertyInstanceRemovedWorkspaceEvent() { }

    public CustomItemPropertyInstanceRemovedWorkspaceEvent(string guid, string itemGuid, string definitionGuid)
    {
      Guid = guid;
      ItemGuid = itemGuid;
      DefinitionGuid = definitionGuid;
    }
  }
}
