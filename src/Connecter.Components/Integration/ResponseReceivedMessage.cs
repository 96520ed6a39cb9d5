using System.Linq;
using Connecter.Integration;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// Message that indicates that <see cref="TcpResponseMessage"/> was received from the integration app.
    /// </summary>
    internal class ResponseReceivedMessage : IMessage
    {
        public MessageMetadata MessageMetadata { get; private set; }
        /// <summary>
        /// Read through MessageMetadata, so the metadata passed to the constructor must not be
        /// null.
        /// </summary>
        public string CorrelationID
        {
            get { return MessageMetadata.CorrelationID; }
        }

        /// <summary>
        /// Stored as object; its concrete type is not checked here.
        /// </summary>
        public object Response { get; private set; }

        public ResponseReceivedMessage(MessageMetadata messageMetadata, object response)
        {
            MessageMetadata = messageMetadata;
            Response = response;
        }
    }
}
