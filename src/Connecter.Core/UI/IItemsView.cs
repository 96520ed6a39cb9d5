/*
 * Describes an items view for its callers. The view reports visibility, filtering, supplying and
 * loading state, and raises an event for each change. Supply start and end are raised as separate
 * events. Selection can be set by item or by file path, and the view raises selection events while
 * the selection is changing and after it has changed. GetSelectionSnapshot captures the current
 * selection, and RestoreSelection takes that snapshot back to reapply it.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System;
using System.Collections.Generic;

namespace Connecter.UI
{
	public interface IItemsView
	{
		bool HasVisibleItems { get; }
		int VisibleItemsCount { get; }
		bool IsFilteringItems { get; }
		bool IsSupplying { get; }
		bool IsLoading { get; }

		event EventHandler SupplyStarted;
		event EventHandler SupplyEnded;
		event EventHandler IsLoadingChanged;
		event EventHandler VisibleItemsChanged;
		event EventHandler HasVisibleItemsChanged;
		event EventHandler IsFilteringItemsChanged;
		event ItemsSelectionChangingEventHandler SelectionChanging;
		event ItemsSelectionChangedEventHandler SelectionChanged;

		IEnumerable<IBaseItem> GetVisibleItems();
		IEnumerable<IBaseItem> GetSelectedItems();

		bool IsItemVisible(IBaseItem item);
		bool Focus(IBaseItem item);

		ItemsSelectionSnapshot GetSelectionSnapshot();
		void SelectItem(IBaseItem item);
		void SelectItems(IEnumerable<IBaseItem> items);
		void SelectItemWithPath(FilePath filePath);
		void SelectItemWithPaths(IEnumerable<FilePath> filePaths);
		void RestoreSelection(ItemsSelectionSnapshot selectionSnapshot);
		void SelectAllItems();
	}
}
