/*
 * Keeps a typed selection collection in step with a list box's selection changes and then updates
 * each changed item's IsSelected. The handler receives the added and removed items, copies them
 * into typed lists, and applies them to the ObservableCollectionEx<T> read from the inherited
 * SelectedItems. A single one-for-one change is written in place; pure adds skip items already
 * present; pure removes go through Remove or RemoveRange; any other mix goes to AddRemoveRange.
 * The two empty subclasses fix T to BaseViewModel and IGalleryItemViewModel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using sybelio.Collections;
using Connecter.ViewModels;

namespace Connecter.Interactivity
{
    public class ListBoxMultiSelectBehavior<T> : ListBoxMultiSelectBehavior
    {
        /// <summary>
        /// The as-cast gives null when SelectedItems is not an ObservableCollectionEx of exactly
        /// this T, and every branch of the handler dereferences the result, so the bound collection
        /// must have that type.
        /// </summary>
        protected ObservableCollectionEx<T> GetTypedSelectedItems()
        {
            return SelectedItems as ObservableCollectionEx<T>;
        }
        protected override void OnListBoxSelectionChanged(IList addedItems, IList removedItems)
        {
            int addCount = addedItems.Count;
            int removeCount = removedItems.Count;

            // Cast<T> throws InvalidCastException on any item that is not a T; ToList copies the
            // items so later changes to the event's lists do not affect them.
            var addedItmsArr = addedItems.Cast<T>().ToList();
            var removedItmsArr = removedItems.Cast<T>().ToList();

            var typedSelectedItems = GetTypedSelectedItems();

            // One added and one removed is a swap written in place of the removed item; if that
            // item is not in the collection, the added item is appended instead.
            if (addCount == 1 && removeCount == 1)
            {
                // Example: the collection holds [A, B, C], B is removed and D is added, so IndexOf
                // gives 1 and the result is [A, D, C], keeping D where B was.
                int removedIndex = typedSelectedItems.IndexOf(removedItmsArr[0]);
                if (removedIndex >= 0)
                    typedSelectedItems[removedIndex] = addedItmsArr[0];
                else if (!typedSelectedItems.Contains(addedItmsArr[0]))
                    typedSelectedItems.Add(addedItmsArr[0]);
            }
            else if (addCount > 0 && removeCount == 0)
            {
                if (addedItems.Count > 1)
                {
                    // Items already in the collection are filtered out, so adding a run that
                    // overlaps the current selection creates no duplicates.
                    typedSelectedItems.AddRange(addedItmsArr.Where(itm => !typedSelectedItems.Contains(itm)));
                }
                else
                {
                    if (!typedSelectedItems.Contains(addedItmsArr[0]))
                        typedSelectedItems.Add(addedItmsArr[0]);
                }
            }
            else if (addCount == 0 && removeCount > 0)
            {
                if (removedItems.Count > 1)
                {
                    typedSelectedItems.RemoveRange(removedItmsArr);
                }
                else
                {
                    typedSelectedItems.Remove(removedItmsArr[0]);
                }
            }
            else if (addCount > 0 && removeCount > 0)
                typedSelectedItems.AddRemoveRange(addedItmsArr, removedItmsArr);
            // Added items are set to true before removed items are set to false. An item that
            // appears in both lists therefore ends up not selected.
            if (AssociatedObject.IsLoaded)
            {
                foreach (T addedItem in addedItmsArr)
                {
                    SetIsSelectedIfSelectable(addedItem, true);
                }
                foreach (T removedItem in removedItmsArr)
                {
                    SetIsSelectedIfSelectable(removedItem, false);
                }
            }
        }
    }
    /// <summary>
    /// Fixes T to BaseViewModel. Every item in the bound collection must then be a BaseViewModel.
    /// </summary>
    public class ListBoxMultiSelectBehaviorForBaseViewModel : ListBoxMultiSelectBehavior<BaseViewModel>
    {
    }
    /// <summary>
    /// The gallery's list box selection, mirrored into IGalleryViewModel.SelectedItems, from which
    /// GallerySelectionViewModel updates the items selection.
    /// </summary>
    public class ListBoxMultiSelectBehaviorForGalleryItemViewModel : ListBoxMultiSelectBehavior<IGalleryItemViewModel>
    {
    }
}
