/*
 * Wraps the item a context menu was opened on. Item unwraps ItemResult.Result on every read, and
 * ForItem builds the wrapper from a bare item.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
	public	  class ItemsContextMenuTarget
	{
		public static ItemsContextMenuTarget ForItem(IBaseItem item)
		{
			return new ItemsContextMenuTarget(new ItemSupplyResult(item));
		}

		public IBaseItem Item
		{
			get { return ItemResult.Result; }
		}

		public ItemSupplyResult ItemResult
		{
			get; private set;
		}

		public ItemsContextMenuTarget(ItemSupplyResult item)
		{
			ItemResult = item;
		}
	}
}
