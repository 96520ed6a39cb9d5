/*
 * Pairs a stored workspace event with its entry ID, originator, timestamp and the Guid of the
 * transaction it belongs to; all values are fixed at construction.
 */
using System;

namespace Connecter.Teamwork.DataAccess
{
  public class WorkspaceEventEntry
  {
    public long ID { get; private set; }
    public WorkspaceEventOriginator Originator { get; private set; }
    public Guid TransationGuid { get; private set; }
    public DateTime Timestamp { get; private set; }
    public IWorkspaceEvent Event { get; private set; }

    public WorkspaceEventEntry(long id, WorkspaceEventOriginator originator,  Guid transationGuid, DateTime timestamp, IWorkspaceEvent evnt)
    {
      ID = id;
      Event = evnt;
      Timestamp = timestamp;
      TransationGuid = transationGuid;
      Originator = originator;
    }
  }
}
