/*
 * An IRequestResponseLogger whose methods do nothing, for sessions where request and response
 * traffic should not be recorded. The shared Instance can be used wherever one is needed, because
 * the class holds no state.
 */
using Connecter.Integration;
using Connecter.IO;

namespace Connecter.Components.Integration
{
    internal class NoLoggingRequestResponseLogger : IRequestResponseLogger
    {
        public static readonly NoLoggingRequestResponseLogger Instance = new NoLoggingRequestResponseLogger();

        public void RequestSent(int sessionID, IntegrationMessage message)
        {

        }

        public void ResponseReceived(int sessionID, MessageMetadata metadata, object response)
        {

        }
    }
}
