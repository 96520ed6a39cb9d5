using System.Linq;

namespace Connecter.Teamwork
{
    /// <summary>
    /// Helper class to provide event data about the occured event which the app context is aware of.
    /// </summary>
    public sealed class WorkspaceEventData
    {
        /// <summary>
        /// Gets the workspace event originator which triggered the event.
        /// </summary>
        public WorkspaceEventOriginator Originator { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this event was triggered by the same running app session (executed from this same app instance) or if it was triggered by a different app session.
        /// </summary>
        public bool IsFromThisAppInstance { get; private set; }

        /// <summary>
        /// Gets the event instance.
        /// </summary>
        public IWorkspaceEvent Event { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkspaceEventData"/> class.
        /// </summary>
        /// <param name="originator">The workspace event originator which triggered the event.</param>
        /// <param name="isFromThisAppInstance">Value indicating whether this event was triggered by the same running app session (executed from this same app instance) or if it was triggered by a different app session.</param>
        /// <param name="evnt">The event instance</param>
        public WorkspaceEventData(WorkspaceEventOriginator originator, bool isFromThisAppInstance, IWorkspaceEvent evnt)
        {
            // The values are assigned once and exposed through private setters, so the event data
            // cannot be changed after it is constructed.
            this.Originator = originator;
            this.IsFromThisAppInstance = isFromThisAppInstance;
            this.Event = evnt;
        }
    }
}
