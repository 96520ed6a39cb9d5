/*
 * Carries a workspace event recording a new shared value on a definition, with its serialized
 * text.
 */
namespace Connecter
{
  public class SharedCustomPropertyValueAddedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string DefinitionGuid { get; set; }
    public string Value { get; set; }

    public SharedCustomPropertyValueAddedWorkspaceEvent() { }

    public SharedCustomPropertyValueAddedWorkspaceEvent(string guid, string definitionGuid, string value)
    {
      Guid = guid;
      DefinitionGuid = definitionGuid;
      Value = value;
    }
  }
}
