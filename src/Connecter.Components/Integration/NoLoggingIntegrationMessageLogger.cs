/*
 * Implements the logger and read-only log interfaces without storing anything: LogMessage leaves
 * the stream unread, both collections are always empty, and this class never raises
 * NewMessagesLogged.
 */
using System;
using System.IO;
using System.Linq;
using Connecter.Components.MessageLogViewer;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    internal class NoLoggingIntegrationMessageLogger : IIntegrationMessageLogger, IReadOnlyMessageLog
    {
        public System.Collections.Generic.IEnumerable<MessageLogEntry> Messages
        {
            get { return Enumerable.Empty<MessageLogEntry>(); }
        }
        
        public System.Collections.Generic.IEnumerable<MessageLogViewerEntry> Entries
        {
            get { return Enumerable.Empty<MessageLogViewerEntry>(); }
        }

        public void LogMessage(Stream stream, IIntegrationMessageSerializer serializer) { }
        public event EventHandler NewMessagesLogged;
    }
}
