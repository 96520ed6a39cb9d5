/*
 * Asks handlers whether an item's tooltip may show; a handler answers by setting CanShow.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels {
	internal class CanShowItemTooltipMessage {
		public IBaseItem Item { get; private set; }

		public bool CanShow { get; set; }

		public CanShowItemTooltipMessage(IBaseItem item) {
			Item = item;
		}
	}
}
