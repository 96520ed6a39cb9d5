/*
 * Reads items out of a selection. GetSelectedItems uses SelectedItems directly. The other methods
 * flatten the Items of every selected element, take each entry's Result, and optionally filter
 * through EnumerateAllSelectedItems.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
    public static class IItemsSelectionExtensions
    {
        public static IReadOnlyList<IBaseItem> GetSelectedItems(this IItemsSelection selection)
        {
            // ToArray takes a snapshot, so later changes to the selection do not show in the
            // returned list.
            return selection.SelectedItems.Select(r => r.Result).ToArray();
        }

        public static IReadOnlyList<IBaseItem> GetAllSelectedItems(this IItemsSelection selection)
        {
            return selection.SelectedElements.SelectMany(r => r.Items).Select(r => r.Result).ToArray();
        }

        public static IEnumerable<IBaseItem> EnumerateAllSelectedItems(this IItemsSelection selection, System.Func<IBaseItem, bool> predicate)
        {
            // Lazy: nothing is read until the caller enumerates, and the predicate runs again for
            // each item on every enumeration.
            return selection.SelectedElements.SelectMany(r => r.Items).Select(r => r.Result).Where(i => predicate(i));
        }
        
        public static IReadOnlyList<IBaseItem> GetAllSelectedItemsWithExtensions(this IItemsSelection selection, IEnumerable<FileExtension> extensions)
        {
            // An empty extensions sequence matches nothing and yields an empty list.
            return selection.EnumerateAllSelectedItems(i => extensions.Contains(i.Extension)).ToArray();
        }

        public static IReadOnlyList<IBaseItem> GetAllSelectedNonMissingItems(this IItemsSelection selection)
        {
            // Keeps only the items whose IsFileMissingInFS is false, copied into an array at call
            // time.
            return selection.EnumerateAllSelectedItems(i => !i.IsFileMissingInFS).ToArray();
        }
    }
}
