/*
 * Names a file-system response file after the message GUID, with the extension tied to the
 * message's format.
 */
namespace Connecter.Integration
{
	using Connecter.IO;

	public static class ResponsePolicy
	{
		public static FileName GetResponseFileNameForFileSystemEndpoint(string messageGuid, MessageFormat messageFormat)
		{
			return FileName.Create(messageGuid, messageFormat.AssociatedExtension);
		}
	}
}
