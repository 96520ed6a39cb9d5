/*
 * Holds one logged integration message as text, together with its local logging time and the
 * serializer able to parse it. TryConvertToMessageLogViewerEntry turns it into a viewer row, using
 * the serializer's metadata when parsing succeeds.
 */
using System;
using System.IO;
using System.Text;
using Connecter.Components.MessageLogViewer;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    internal class MessageLogEntry
    {
        public static MessageLogEntry Create(Stream message, IIntegrationMessageSerializer serializer)
        {
            using (var ms = new MemoryStream())
            {
                // Copies from the stream's current position to its end and decodes the bytes as
                // UTF-8; only the memory buffer is disposed, and the caller's stream is left open.
                message.CopyTo(ms);
                return new MessageLogEntry(DateTime.Now, Encoding.UTF8.GetString(ms.ToArray()), serializer);
            }
        }

        public static MessageLogEntry Create(string message, IIntegrationMessageSerializer serializer)
        {
            return new MessageLogEntry(DateTime.Now, message, serializer);
        }

        public DateTime LoggedAt { get; private set; }
        public string Message { get; private set; }
        public IIntegrationMessageSerializer Serializer { get; private set; }

        public MessageLogEntry(DateTime loggedAt, string message, IIntegrationMessageSerializer serializer)
        {
            LoggedAt = loggedAt;
            Message = message;
            Serializer = serializer;
        }

        public MessageLogViewerEntry TryConvertToMessageLogViewerEntry()
        {
            try
            {
                IntegrationMessageData data = null;
                var messageIsValid = Serializer.TryReadMessage(Message, out data);
                // A false result and any exception, including one from a null Serializer or
                // missing Metadata, produce the same "Invalid message" row, so callers never see a
                // throw.
                return messageIsValid
                    ? new MessageLogViewerEntry(data.Metadata.Type, data.Metadata.Name, Message, LoggedAt)
                    : new MessageLogViewerEntry("Invalid message", "Invalid message", Message, LoggedAt);
            }
            catch (Exception)
            {
                return new MessageLogViewerEntry("Invalid message", "Invalid message", Message, LoggedAt);
            }
        }
    }
}
