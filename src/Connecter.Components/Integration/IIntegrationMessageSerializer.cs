/*
 * Turns integration messages into bytes and reads them back from a stream, for one MessageFormat.
 */
using System.IO;

namespace Connecter.Components.Integration
{
	internal interface IIntegrationMessageSerializer
	{
		MessageFormat MessageFormat { get; }
		byte[] Serialize(IntegrationMessage message);
		bool TryReadMessage(Stream stream, out IntegrationMessageData messageData);
	}
}
