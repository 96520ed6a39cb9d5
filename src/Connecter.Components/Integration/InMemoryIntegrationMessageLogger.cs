/*
 * Keeps logged integration messages in memory and notifies listeners after each one is added:
 * LogMessage reads the stream into a MessageLogEntry, enqueues it, then raises NewMessagesLogged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Connecter.Components.MessageLogViewer;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    internal class InMemoryIntegrationMessageLogger : IIntegrationMessageLogger, IReadOnlyMessageLog
    {
        private readonly FixedSizeQueue<MessageLogEntry> mMessages = new FixedSizeQueue<MessageLogEntry>(10, false);
        
        public IEnumerable<MessageLogEntry> Messages
        {
            get { return mMessages.ToArray(); }
        }

        public IEnumerable<MessageLogViewerEntry> Entries
        {
            // Every read converts each stored message again, and a failed conversion becomes an
            // "Invalid message" row rather than an exception.
            get { return Messages.Select(m => m.TryConvertToMessageLogViewerEntry()).ToArray(); }
        }

        public event EventHandler NewMessagesLogged;

        public void LogMessage(Stream stream, IIntegrationMessageSerializer serializer)
        {
            mMessages.Enqueue(MessageLogEntry.Create(stream, serializer));
            RaiseNewMessagesLoggedEvent();
        }

        private void RaiseNewMessagesLoggedEvent()
        {
            // Copying to a local means an unsubscribe between the null check and the call cannot
            // lead to invoking null.
            var handler = NewMessagesLogged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
