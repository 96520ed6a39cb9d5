namespace Connecter
{
    /// <summary>
    /// Marker for a change recorded in a workspace (stored with the workspace's events and
    /// handed to the workspace events handlers).
    /// </summary>
    public interface IWorkspaceEvent
    {
    }
}
