/*
 * Describes selection state for item lists. Helpers classify supply modes as search or isolated
 * views, and two event argument types each carry a selection snapshot. ItemsSelectionSnapshot
 * holds the selected elements, items and stacks as three separate lists supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
	public static class ItemsSupplyModeExtensions
	{
		public static bool IsIsolatedView(this ItemsSupplyMode mode)
		{
			return mode == ItemsSupplyMode.IsolatedView;
		}

		public static bool IsSearchMode(this ItemsSupplyMode mode)
		{
			// Five modes count as search, including InSelectedTagsIntersection; IsolatedView and
			// any other value do not.
			return mode == ItemsSupplyMode.SearchInAllFolders || mode == ItemsSupplyMode.SearchInSelectedFolder || mode == ItemsSupplyMode.SearchInAllTags || mode == ItemsSupplyMode.SearchInSelectedTags || mode == ItemsSupplyMode.InSelectedTagsIntersection;
		}
	}
	
    public static class SupplyModeExtensions
    {
        public static bool IsSearchMode(this SupplyMode mode)
        {
            return mode == SupplyMode.Search;
        }
    }

	public class ItemsSelectionChangingEventArgs : EventArgs
	{
		public ItemsSelectionSnapshot SelectionSnapshot { get; private set; }

		public ItemsSelectionChangingEventArgs(ItemsSelectionSnapshot selectionSnapshot)
		{
			SelectionSnapshot = selectionSnapshot;
		}
	}

	public class ItemsSelectionChangedEventArgs : EventArgs
	{
		public ItemsSelectionSnapshot SelectionSnapshot { get; private set; }

		public ItemsSelectionChangedEventArgs(ItemsSelectionSnapshot selectionSnapshot)
		{
			SelectionSnapshot = selectionSnapshot;
		}
	}

	public class ItemsSelectionSnapshot
	{
		public bool IsEmpty { get { return !HasSelectedElements; } }
		/// <summary>
		/// Emptiness is judged by SelectedElements alone, not by SelectedItems or SelectedStacks.
		/// </summary>
		public bool HasSelectedElements { get { return SelectedElements.Any(); } }

		public IBaseItem FirstSelectedItem 
		{ 
			get
			{
				// Returns the Result of the first ItemSupplyResult, or null when SelectedItems is
				// empty.
				var firstItem = SelectedItems.FirstOrDefault();
				return firstItem != null ? firstItem.Result : null;
			} 
		}
		public IBaseItem LastSelectedItem 
		{ 
			get 
			{
				var lastItem = SelectedItems.LastOrDefault();
				return lastItem != null ? lastItem.Result : null;
			} 
		}

		/// <summary>
		/// You can use <see cref="Model.BusinessObjects.ItemFactory.ItemFactory.UnwrapLinks"/> or another method to get 
		/// <see cref="IBaseItem"/>s if you need them.
		/// </summary>
		public IReadOnlyList<ItemSupplyResult> SelectedItems { get; private set; }

		public IReadOnlyList<ItemsStack> SelectedStacks { get; private set; }

		public IReadOnlyList<IItemsSupplyElement> SelectedElements { get; private set; }

		public IItemsSupplyElement LastElement { get { return SelectedElements.LastOrDefault(); } }
		/// <summary>
		/// True for exactly one item and no stacks; the element list is not consulted.
		/// </summary>
		public bool HasSignleSelectedItemOnly { get { return SelectedItems.Count == 1 && (SelectedStacks.Count == 0); } }

		public ItemsSelectionSnapshot(IReadOnlyList<IItemsSupplyElement> selectedElements, IReadOnlyList<ItemSupplyResult> items, IReadOnlyList<ItemsStack> stacks)
		{
			SelectedElements = selectedElements;
			SelectedItems = items;
			SelectedStacks = stacks;
		}

		public IEnumerable<IBaseItem> EnumerateAllSelectedItems()
		{
			// Flattens the Items of every selected element in order. The query is deferred, so
			// nothing runs until it is enumerated.
			return SelectedElements.SelectMany(e => e.Items).Select(r => r.Result);
		}

		public IBaseItem TryGetFirstItemFromLastSelectedElement()
		{
			// Returns null when there are no elements or when the last element has no items.
			var lastElement = LastElement;
			if(lastElement != null)
			{
				var item = lastElement.Items.FirstOrDefault();
				if(item != null)
				{
					return item.Result;
				}
			}

			return null;
		}

		public IEnumerable<IBaseItem> EnumerateSelectedItems(int maxItemsCount)
		{
			// Stops after maxItemsCount items; a count of zero or less yields an empty sequence.
			return EnumerateAllSelectedItems().Take(maxItemsCount);
		}
	}
}
