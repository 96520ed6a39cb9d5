/*
 * Immutable row for the message log viewer. It holds a type label, a name, the message rendered as
 * text and a timestamp, all fixed by the constructor.
 */
using System;

namespace Connecter.Components.MessageLogViewer
{
    public class MessageLogViewerEntry
    {
        public MessageLogViewerEntry(string type, string name, string messageAsText, DateTime timestamp)
        {
            Type = type;
            Name = name;
            MessageAsText = messageAsText;
            Timestamp = timestamp;
        }

        public string Type { get; private set; }

        public string Name { get; private set; }

        public string MessageAsText { get; private set; }

        public DateTime Timestamp { get; private set; }
    }
}
