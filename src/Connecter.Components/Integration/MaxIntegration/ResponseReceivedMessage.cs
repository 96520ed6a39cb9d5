/*
 * Immutable message pairing a response object with the correlation ID that a waiting request
 * compares against its own Guid.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    internal class ResponseReceivedMessage : IMessage
    {
        public string CorrelationID {get; private set;}
        public object Response {get; private set;}

        public ResponseReceivedMessage(string correlationID, object response)
        {
            CorrelationID = correlationID;
            Response = response;
        }
    }
}
