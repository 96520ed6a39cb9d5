/*
 * Answers any message whose type is "Ping", ignoring case, with a PingResponse; MEF exports one
 * shared instance as an IMessageHandler.
 */
using Connecter.Integration;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.MessageHandlers
{
    [Export(typeof(IMessageHandler))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    class PingMessageHandler : IMessageHandler
    {
        public bool CanHandle(MessageMetadata messageMetadata) => messageMetadata
            .Type.ExactMatchNoCase("Ping");

        public Type ExpectedContentBodyType(MessageMetadata messageMetadata) => typeof(Ping);

        /// <summary>
        /// The message content is never read and nothing is awaited, so the task completes
        /// synchronously with the same reply for every ping.
        /// </summary>
        public async Task<HandleMessageResult> HandleAsync(Message message)
        {
            return HandleMessageResult.WithResponse(new PingResponse());
        }
    }
}
