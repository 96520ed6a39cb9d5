/*
 * Contract for a workspace events handler, with an ID, an ordering priority and a flag for
 * skipping events raised by this app instance. Initialize returns Keep or Discard, and separate
 * methods handle events and unobserved events.
 */
using System.Threading.Tasks;

namespace Connecter.Teamwork
{
    public interface IWorkspaceEventsHandler
    {
        string ID { get; }
        double OrderingPriority { get; }
        bool SkipEventsFromThisAppInstance { get; }

        WorkspaceEventsHandlerInitResult Initialize();
        Task HandleEventAsync(WorkspaceEventData eventData);
        Task HandleUnobservedEventAsync(IWorkspaceEvent evnt);
    }

    public enum WorkspaceEventsHandlerInitResult
    {
        Keep,
        Discard,
    }
}
