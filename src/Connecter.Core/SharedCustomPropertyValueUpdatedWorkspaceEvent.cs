/*
 * Carries a workspace event recording a changed shared value of a definition, with the old and new
 * serialized text.
 */
namespace Connecter
{
  public class SharedCustomPropertyValueUpdatedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string DefinitionGuid { get; set; }
    public string OldValue { get; set; }
    public string NewValue { get; set; }

    public SharedCustomPropertyValueUpdatedWorkspaceEvent() { }

    public SharedCustomPropertyValueUpdatedWorkspaceEvent(string guid, string definitionGuid, string oldValue, string newValue)
    {
      Guid = guid;
      DefinitionGuid = definitionGuid;
      OldValue = oldValue;
      NewValue = newValue;
    }
  }
}
