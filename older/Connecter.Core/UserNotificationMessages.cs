/*
 * Clipboard copy confirmations, singular for one file and plural for several.
 */
namespace Connecter
{
	public static class UserNotificationMessages
	{
		public const string FileCopiedToClipboard = "File copied to clipboard";
		public const string FilesCopiedToClipboard = "Files copied to clipboard";
	}
}
