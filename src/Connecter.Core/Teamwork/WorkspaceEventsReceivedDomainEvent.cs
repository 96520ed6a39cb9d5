/*
 * Domain event that passes a received batch of workspace events on to subscribers, keeping the
 * sequence reference it was given.
 */
using System.Collections.Generic;

namespace Connecter.Teamwork
{
	public sealed class WorkspaceEventsReceivedDomainEvent : IDomainEvent
	{
		public IEnumerable<WorkspaceEventData> EventDataList { get; private set; }

		public WorkspaceEventsReceivedDomainEvent(IEnumerable<WorkspaceEventData> events)
		{
			EventDataList = events;
		}
	}
}
