/*
 * Outcomes of reading an inter-user message from the clipboard.
 */
namespace Connecter.Components.InterUserMessaging
{
	public enum GetInterUserMessageFromClipboardStatus
	{
		Successful,
		InvalidMessage,
		MessageNotContainedInClipboard
	}
}
