/*
 * A read-only view of the current selection of items and stacks, with counts, lists, the last
 * selected element, changing and changed events, and a snapshot.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemsSelection
    {
        int AllSelectedObjectsCount { get; }
        int SelectedItemsCount { get; }
        int SelectedStacksCount { get; }
        bool HasSelectedItems { get; }
        bool HasSelectedStacks { get; }

        IReadOnlyList<ItemSupplyResult> SelectedItems { get; }
        IReadOnlyList<ItemsStack> SelectedStacks { get; }
        IReadOnlyList<IItemsSupplyElement> SelectedElements { get; }
        IItemsSupplyElement LastSelectedElement { get; }

        event ItemsSelectionChangingEventHandler ItemsSelectionChanging;
        event ItemsSelectionChangedEventHandler ItemsSelectionChanged;

        bool IsItemSelected(IBaseItem item);
        bool IsStackSelected(ItemsStack stack);

        /// <summary>
        /// Returns an ItemsSelectionSnapshot object, separate from the live lists above.
        /// </summary>
        ItemsSelectionSnapshot GetSnapshot();
    }
}
