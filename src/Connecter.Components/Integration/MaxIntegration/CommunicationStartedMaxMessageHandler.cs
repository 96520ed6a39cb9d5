/*
 * Exported as a shared MEF IMessageHandler, it claims integration messages whose metadata type is
 * "StartTcpCommunication", declares StartTcpCommunication as their body type, and forwards the
 * body onto MessageBus.
 */
using System.ComponentModel.Composition;
using Connecter.Integration;

namespace Connecter.Components.Integration.MaxIntegration
{
    [Export(typeof (IMessageHandler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CommunicationStartedMaxMessageHandler : IMessageHandler
    {

        public bool CanHandle(MessageMetadata messageMetadata)
        {
            // string.Equals on two strings is ordinal and case-sensitive, so other casings are not
            // handled.
            return string.Equals(messageMetadata.Type, "StartTcpCommunication");
        }

        public System.Type ExpectedContentBodyType(MessageMetadata messageMetadata)
        {
            return typeof (StartTcpCommunication);
        }

        public void Handle(Connecter.Integration.Message message)
        {
            var communicationStarted = (StartTcpCommunication) message.Content;
            MessageBus.SendMessageAsync(communicationStarted);
        }
    }
}
