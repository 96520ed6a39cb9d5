/*
 * Minimal selection contract that lists all items and the selected items, and selects one item.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;

namespace Connecter.UI
{
	public interface ISupportItemsSelection
	{
		IEnumerable<IBaseItem> GetItems();
		IEnumerable<IBaseItem> GetSelectedItems();
		void SelectItem(IBaseItem item);
	}
}
