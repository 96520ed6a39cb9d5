/*
 * Integer error codes shared across integrations; zero means no error, and folder-related codes
 * start at 51.
 */
namespace Connecter.Components.Integration
{
	public static class CommonErrorCodes
	{
		public const int None = 0;
		public const int UnexcpectedError = 1;
		public const int UnknownMessageReceived = 2;
		public const int HandlerNotFound = 3;
		public const int ServiceUnavailable = 4;
		public const int ReceivingMessageFailed = 5;
		public static class Folders
		{
			public const int FolderNotSupported = 51;
		}
	}
}
