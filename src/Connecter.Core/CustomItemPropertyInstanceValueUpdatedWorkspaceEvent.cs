/*
 * Carries a workspace event recording a changed non-shared value of a property instance, with both
 * the previous and the new value.
 */
namespace Connecter
{
  public class CustomItemPropertyInstanceValueUpdatedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string OldValue { get; set; }
    public string NewValue { get; set; }

    public CustomItemPropertyInstanceValueUpdatedWorkspaceEvent() { }

    public CustomItemPropertyInstanceValueUpdatedWorkspaceEvent(string guid, string oldValue, string newValue)
    {
      Guid = guid;
      OldValue = oldValue;
      NewValue = newValue;
    }
  }
}
