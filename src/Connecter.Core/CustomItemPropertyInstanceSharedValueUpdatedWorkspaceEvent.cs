/*
 * Carries a workspace event recording that a property instance now points to a different shared
 * value, identified by its Guid.
 */
namespace Connecter
{
  public class CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent : IWorkspaceEvent
  {
    public string Guid { get; set; }
    public string NewValueGuid { get; set; }

    public CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent() { }

    public CustomItemPropertyInstanceSharedValueUpdatedWorkspaceEvent(string guid, string newValueGuid)
    {
      Guid = guid;
      NewValueGuid = newValueGuid;
    }
  }
}
