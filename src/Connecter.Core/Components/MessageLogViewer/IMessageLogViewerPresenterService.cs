/*
 * Shows a message log viewer for a read-only log exposing entries and a new-messages event.
 */
using System.Collections.Generic;

namespace Connecter.Components.MessageLogViewer
{
	public interface IMessageLogViewerPresenterService : IDispatcherObject<IMessageLogViewerPresenterService>
	{
		void Show(IReadOnlyMessageLog log);
	}
	
	public interface IReadOnlyMessageLog
	{
		IEnumerable<MessageLogViewerEntry> Entries { get; }

		event System.EventHandler NewMessagesLogged;
	}
}
