using System;
using System.Threading.Tasks;
using Connecter.Extensibility.Integration;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// Message handler that will collect the responses send from other processes that it was sent earlier by either the plugin or the connecter itself. 
    /// </summary>
    internal abstract class ResponseReceivedMessageHandlerBase : IMessageHandler
    {
        /// <summary>
        /// Starts empty, so CanHandle returns false for every type until a derived class registers
        /// its message types here.
        /// </summary>
        protected readonly MessageRegistry mMessageRegistry; 

        public ResponseReceivedMessageHandlerBase()
        {
            mMessageRegistry = new MessageRegistry();
        }

        public bool CanHandle(MessageMetadata messageMetadata)
        {
            return mMessageRegistry.ContainsTypeFor(messageMetadata.Type);
        }

        public System.Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            return mMessageRegistry.GetMessageType(messageMetadata.Type);
        }

        /// <summary>
        /// Forwards the received content on the message bus as a ResponseReceivedMessage that keeps
        /// the original metadata. It returns WithoutResponse, so this handler itself produces no
        /// reply.
        /// </summary>
        public async Task<HandleMessageResult> HandleAsync(Message message)
        {
            MessageBus.SendMessageAsync(new ResponseReceivedMessage(message.Metadata, message.Content));
            return HandleMessageResult.WithoutResponse;
        }
    }
}
