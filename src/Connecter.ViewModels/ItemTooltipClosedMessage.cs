/*
 * Reports which item's tooltip closed; ItemSelectionTooltipBase stops when it matches its current
 * item.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels {
	public class ItemTooltipClosedMessage {
		public IBaseItem Item { get; private set; }

		public ItemTooltipClosedMessage(IBaseItem item) {
			Item = item;
		}
	}
}
