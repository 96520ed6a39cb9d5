/*
 * Carries a workspace event recording removal of a property instance that pointed to a shared
 * value, with the instance, item and definition Guids.
 */
namespace Connecter
{
  public class SharedCustomItemPropertyInstanceRemovedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string ItemGuid { get; set; }
    public string DefinitionGuid { get; set; }

    public SharedCustomItemPropertyInstanceRemovedWorkspaceEvent() { }

    public SharedCustomItemPropertyInstanceRemovedWorkspaceEvent(string guid, string itemGuid, string definitionGuid)
    {
      Guid = guid;
      ItemGuid = itemGuid;
      DefinitionGuid = definitionGuid;
    }
  }
}
