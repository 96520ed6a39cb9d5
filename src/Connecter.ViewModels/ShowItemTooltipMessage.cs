/*
 * Asks for a tooltip with given data to appear on an item.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.ViewModels {
	internal class ShowItemTooltipMessage {
		public IBaseItem Item { get; private set; }
		public TooltipData TooltipData { get; private set; }

		public ShowItemTooltipMessage(IBaseItem item, TooltipData tooltipData) {
			Item = item;
			TooltipData = tooltipData;
		}

		/// <summary>
		/// Wraps message and the optional url into a new TooltipData, so callers need not build
		/// one.
		/// </summary>
		public ShowItemTooltipMessage(IBaseItem item, string message, string url = null) : this(item, new TooltipData(message, url)) {
		}
	}
}
