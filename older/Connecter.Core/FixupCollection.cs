/*
 * An observable collection that ignores inserts of items it already contains and clears by
 * removing items one at a time through Remove.
 */
using sybelio.Collections;
using System.Collections.Generic;

namespace Connecter
{
    public class FixupCollection<T> : ObservableCollectionEx<T>
    {
        protected override void ClearItems()
        {
            // Copies the items first, because removing them while enumerating the collection
            // itself would invalidate the enumerator.
            new List<T>(this)
            .ForEach(t => Remove(t));
        }

        protected override void InsertItem(int index, T item)
        {
            if (!Contains(item))
            { base.InsertItem(index, item); }
        }
    }
}
