/*
 * Empty message sent when the item tooltip becomes hidden, asking it to close.
 */
namespace Connecter.ViewModels {
	internal class CloseItemTooltipMessage {}
}
