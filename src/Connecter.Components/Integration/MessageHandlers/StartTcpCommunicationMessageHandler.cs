/*
 * Handles a StartTcpCommunication message by sending a StartTcpCommunicationReceivedMessage on the
 * message bus and turning the outcome into a result. A handled message gives its response, or no
 * response when that is null. An unhandled message is answered with a rejection.
 */
using System;
using Connecter.Integration;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.MessageHandlers
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMessageHandler))]
    class StartTcpCommunicationMessageHandler : IMessageHandler
    {
        public bool CanHandle(MessageMetadata messageMetadata)
        {
            // string.Equals with no comparison argument is ordinal and case-sensitive, so only the
            // exact type "StartTcpCommunication" matches.
            return string.Equals(messageMetadata.Type, nameof(StartTcpCommunication));
        }        

        public async Task<HandleMessageResult> HandleAsync(Message message)
        {            
            // The direct cast throws if Content is of any other type; ExpectedContentBodyType
            // names this same type.
            var content = (StartTcpCommunication)message.Content;

            var startTcpCommunicationReceivedMessage = new StartTcpCommunicationReceivedMessage(content);

            await MessageBus.SendMessageAsync(startTcpCommunicationReceivedMessage).ConfigureAwait(false);

            // IsHandled and Response are read only after the send has been awaited.
            if (startTcpCommunicationReceivedMessage.IsHandled)
            {                
                return startTcpCommunicationReceivedMessage.Response != null ? HandleMessageResult.WithResponse(startTcpCommunicationReceivedMessage.Response) : HandleMessageResult.WithoutResponse;                
            }

            return HandleMessageResult.WithResponse(StartTcpCommunicationResponse.Rejected());            
        }

        public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            return typeof(StartTcpCommunication);
        }
    }
}
