/*
 * Default base for workspace event handlers: subclasses must supply an ID and both event methods,
 * and inherit an ordering priority of 100, skipping of events from this app instance, and an
 * Initialize result that keeps the handler.
 */
using System.Threading.Tasks;

namespace Connecter.Teamwork
{
    internal abstract class WorkspaceEventsHandlerBase : IWorkspaceEventsHandler
    {
        public abstract string ID { get; }
        public abstract Task HandleEventAsync(WorkspaceEventData eventData);
        public abstract Task HandleUnobservedEventAsync(IWorkspaceEvent evnt);

        public virtual double OrderingPriority => 100;
        public virtual bool SkipEventsFromThisAppInstance => true;

        public virtual WorkspaceEventsHandlerInitResult Initialize()
        {
            return WorkspaceEventsHandlerInitResult.Keep;
        }
    }
}
