using Connecter.DataAccess;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Base of the workspace entities: a change made through an entity records its workspace
    /// event in the <see cref="WorkspaceEventsRegistry"/> of the calling thread, from which the
    /// command context saves them with the changes.
    /// </summary>
    public abstract class WorkspaceEntityBase
    {
        protected void AddEvent(IWorkspaceEvent evnt)
        {
            WorkspaceEventsRegistry.Add(evnt);
        }
    }
}
