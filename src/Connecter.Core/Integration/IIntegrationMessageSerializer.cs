using System;
using System.IO;
using System.Text;

namespace Connecter.Integration
{
    /// <summary>
    /// TryReadMessage returns false instead of throwing when the input is not a valid message.
    /// </summary>
    public interface IIntegrationMessageSerializer
    {
        MessageFormat MessageFormat { get; }

        /// <summary>
        /// The caller chooses the encoding, and the reader has to use the same one.
        /// </summary>
        Byte[] Serialize(Object message, Encoding encoding);

        Boolean TryReadMessage(Stream stream, out IntegrationMessageData messageData);

        Boolean TryReadMessage(String messageContent, out IntegrationMessageData messageData);
    }
}
