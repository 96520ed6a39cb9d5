/*
 * Wraps a received StartTcpCommunication as an IMessage; handlers can set Response and IsHandled,
 * while the wrapped message stays fixed after construction.
 */
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    public class StartTcpCommunicationReceivedMessage : IMessage
    {
        public StartTcpCommunication Message { get; private set; }

        public IMessageResponse Response { get; set; }

        public bool IsHandled { get; set; }

        public StartTcpCommunicationReceivedMessage(StartTcpCommunication message)
        {
            Message = message;
        }
    }
}
