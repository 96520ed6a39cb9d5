/*
 * In-process message, posted on MessageBus by ErrorWhileReceivingDataMessageHandler, that carries
 * the client and session a receive error came from.
 */
namespace Connecter.Components.Integration
{
    class ErrorWhileReceivingData : IMessage
    {
        public ClientSessionDetails SessionDetails { get; private set; }

        public ErrorWhileReceivingData(ClientSessionDetails sessionDetails)
        {
            this.SessionDetails = sessionDetails;
        }
    }
}
