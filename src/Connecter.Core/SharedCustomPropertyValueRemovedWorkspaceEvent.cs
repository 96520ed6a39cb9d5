/*
 * Carries a workspace event recording that a shared value was removed from its definition.
 */
namespace Connecter
{
  public class SharedCustomPropertyValueRemovedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string DefinitionGuid { get; set; }

    public SharedCustomPropertyValueRemovedWorkspaceEvent() { }

    public SharedCustomPropertyValueRemovedWorkspaceEvent(string guid, string definitionGuid)
    {
      Guid = guid;
      DefinitionGuid = definitionGuid;
    }
  }
}
