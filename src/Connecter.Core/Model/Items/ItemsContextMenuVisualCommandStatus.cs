/*
 * Immutable result of a visual command's GetStatus. It pairs an availability value with tooltip
 * text.
 */
namespace Connecter.Model.Items
{
	public sealed	class ItemsContextMenuVisualCommandStatus
	{
		/// <summary>
		/// One shared instance with no tooltip. Active and Inactive create a new instance on each
		/// call, carrying the given tooltip.
		/// </summary>
		public static ItemsContextMenuVisualCommandStatus NotAvailable = new ItemsContextMenuVisualCommandStatus(null, ItemsContextMenuVisualCommandAvailability.NotAvailable);

		public static ItemsContextMenuVisualCommandStatus Active(string tooltip)
		{
			return new ItemsContextMenuVisualCommandStatus(tooltip, ItemsContextMenuVisualCommandAvailability.Active);
		}

		public static ItemsContextMenuVisualCommandStatus Inactive(string tooltip)
		{
			return new ItemsContextMenuVisualCommandStatus(tooltip, ItemsContextMenuVisualCommandAvailability.Inactive);
		}

		public string Tooltip { get; private set; }

		public ItemsContextMenuVisualCommandAvailability Availability { get; private set; }

		/// <summary>
		/// Tooltip may be null, and nothing checks it.
		/// </summary>
		public ItemsContextMenuVisualCommandStatus(string tooltip, ItemsContextMenuVisualCommandAvailability status)
		{
			Tooltip = tooltip;
			Availability = status;
		}
	}
}
