/*
 * Adds to the read-only events provider an Add method that writes a sequence of events.
 */
using System.Collections.Generic;

namespace Connecter.Teamwork.DataAccess
{
    public interface IWorkspaceEventsDataProvider : IReadOnlyWorkspaceEventsDataProvider
    {
        void Add(IEnumerable<IWorkspaceEvent> events);
    }
}
