/*
 * Handles integration messages of type "ErrorWhileReceivingData". The body is read as
 * ErrorWhileReceivingDataDTO, its GUIDs become a ClientSessionDetails, and an
 * ErrorWhileReceivingData message is posted on MessageBus. No reply goes back to the sender, and
 * MEF exports one shared instance as an IMessageHandler.
 */
using Connecter.Integration;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    [Export(typeof(IMessageHandler)), PartCreationPolicy(CreationPolicy.Shared)]
    class ErrorWhileReceivingDataMessageHandler : IMessageHandler
    {
        public bool CanHandle(MessageMetadata messageMetadata)
        {
            return messageMetadata.Type == "ErrorWhileReceivingData";
        }

        public Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            return typeof(ErrorWhileReceivingDataDTO);
        }

        public async Task<HandleMessageResult> HandleAsync(Message message)
        {
            var errorWhileReceivingData = ((ErrorWhileReceivingDataDTO)message.Content);
            // The send is not awaited, so the handler returns at once and the outcome of that task
            // is not observed here.
            MessageBus.SendMessageAsync(new ErrorWhileReceivingData(errorWhileReceivingData.ToClientSession()));

            return HandleMessageResult.WithoutResponse;
        }
    }
}
