/*
 * Snapshot of the current selection: selected items, selected stack titles and the last object
 * selected. Immutable arrays keep the snapshot fixed after creation. Empty and ForSingleItem give
 * the common cases; ForSingleItem has no stack titles and no last selected object.
 */
using Connecter.Model.BusinessObjects;
using System.Collections.Immutable;

namespace Connecter.Model
{
    public class ItemsSelectionState
    {
        public static ItemsSelectionState ForSingleItem(IBaseItem item)
        {
            return new ItemsSelectionState(ImmutableArray.Create(item), ImmutableArray<string>.Empty, lastSelectedObject: null);
        }

        public object LastSelectedObject { get; private set; }
        public ImmutableArray<IBaseItem> SelectedItems { get; private set; }
        public ImmutableArray<string> SelectedStackTitles { get; private set; }

        public ItemsSelectionState(ImmutableArray<IBaseItem> items, ImmutableArray<string> stackTitles, object lastSelectedObject)
        {
            SelectedItems = items;
            SelectedStackTitles = stackTitles;
            LastSelectedObject = lastSelectedObject;
        }

        public static ItemsSelectionState Empty = new ItemsSelectionState(ImmutableArray<IBaseItem>.Empty, ImmutableArray<string>.Empty, null);
    }
}
