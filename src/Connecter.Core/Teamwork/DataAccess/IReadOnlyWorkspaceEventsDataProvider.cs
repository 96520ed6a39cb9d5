/*
 * Read-only access to workspace events: the last event ID, and events starting from an event ID or
 * from a date. The maxResultsCount parameter defaults to 0 in both GetEvents overloads.
 */
using System;
using System.Collections.Generic;
using Connecter.DataAccess;

namespace Connecter.Teamwork.DataAccess
{
    public interface IReadOnlyWorkspaceEventsDataProvider : IReadOnlyDataProvider
    {
        long GetLastEventID();
        IEnumerable<WorkspaceEventEntry> GetEvents(long fromEventID, int maxResultsCount = 0);
        IEnumerable<WorkspaceEventEntry> GetEvents(DateTime fromDate, int maxResultsCount = 0);
    }
}
