/*
 * Carries a workspace event recorded when an item gets a property instance that points to a shared
 * value, identified by the value's Guid instead of its text.
 */
namespace Connecter
{
  public class SharedCustomItemPropertyInstanceAddedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string ItemGuid { get; set; }
    public string DefinitionGuid { get; set; }
    public string ValueGuid { get; set; }

    public SharedCustomItemPropertyInstanceAddedWorkspaceEvent() { }

    public SharedCustomItemPropertyInstanceAddedWorkspaceEvent(string guid, string itemGuid, string definitionGuid, string valueGuid)
    {
      Guid = guid;
      ItemGuid = itemGuid;
      DefinitionGuid = definitionGuid;
      ValueGuid = valueGuid;
    }
  }
}
