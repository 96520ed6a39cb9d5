/*
 * Carries a reply message that, like IntegrationMessage, has a Guid, type name and payload, plus a
 * CorrelationID supplied by the caller.
 */
using Connecter;

namespace Connecter.Components.Integration
{
    internal class ResponseIntegrationMessage
    {
        public string Guid { get; private set; }
        public string Type { get; private set; }
        public string CorrelationID { get; private set; }
        public object Payload { get; private set; }

        public ResponseIntegrationMessage()
        {
        }

        /// <summary>
        /// A fresh Guid is generated for every response, while the correlation ID is passed through
        /// unchanged.
        /// </summary>
        public ResponseIntegrationMessage(string type, string correlationID, object payload)
            : this(GuidGenerator.NewStringGuid(false), type, correlationID, payload)
        {
        }

        public ResponseIntegrationMessage(string guid, string type, string correlationID, object payload)
        {
            Guid = guid;
            Type = type;
            Payload = payload;
            CorrelationID = correlationID;
        }
    }
}
