/*
 * Upper-case text for popups after files are moved or copied.
 */
namespace Connecter
{
	public static class PopupNotificationMessages
	{
		public const string FilesMovesSuccessfuly = "FILES MOVED SUCCESSFULLY";
		public const string FilesCopiedSuccessfuly = "FILES COPIED SUCCESSFULLY";
	}
}
