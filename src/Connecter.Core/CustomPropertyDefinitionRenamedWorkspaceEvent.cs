/*
 * Carries a workspace event recording a rename of a custom property definition, with the old and
 * the new name.
 */
namespace Connecter
{
  public class CustomPropertyDefinitionRenamedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string OldName { get; set; }
    public string NewName { get; set; }

    public CustomPropertyDefinitionRenamedWorkspaceEvent() { }

    public CustomPropertyDefinitionRenamedWorkspaceEvent(string guid, string oldName, string newName)
    {
      Guid = guid;
      OldName = oldName;
      NewName = newName;
    }
  }
}
