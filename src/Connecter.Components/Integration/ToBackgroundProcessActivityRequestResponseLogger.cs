/*
 * An IRequestResponseLogger that writes one activity line to the BackgroundProcessReporter for
 * each sent request and each received response. Each line is tagged with the session ID, so
 * traffic from several sessions can be told apart in the same activity log.
 */
using System;
using Connecter.Extensibility;
using Connecter.Integration;
using Connecter.IO;

namespace Connecter.Components.Integration
{
    internal class ToBackgroundProcessActivityRequestResponseLogger : IRequestResponseLogger
    {
        private readonly BackgroundProcessReporter mBackgroundProcessReporter;

        public ToBackgroundProcessActivityRequestResponseLogger(BackgroundProcessReporter backgroundProcessReporter)
        {
            mBackgroundProcessReporter = backgroundProcessReporter;
        }

        public void RequestSent(int sessionID, IntegrationMessage message)
        {
            // Only the message Guid and Type are recorded, not its content.
            mBackgroundProcessReporter.RegisterActivity("Session ID {0} - Message sent: Guid: {1} Type: {2}", sessionID, message.Guid, message.Type);
        }

        public void ResponseReceived(int sessionID, MessageMetadata metadata, object response)
        {
            // The response object itself is not written; only its metadata identifiers and type
            // appear in the activity line.
            mBackgroundProcessReporter.RegisterActivity("Session ID {0} - Response received: Guid: {1} CorrelationID: {2} Type: {3}", sessionID, metadata.Guid, metadata.CorrelationID, metadata.Type);
           
        }
    }
}
