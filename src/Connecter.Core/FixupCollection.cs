/*
 * Collection that ignores an insert of an item already present and clears itself by removing items
 * one at a time, so each item goes through Remove instead of the base clear.
 */
using System.Collections.Generic;
using sybelio.Collections;

namespace Connecter
{
    public class FixupCollection<T> : ObservableCollectionEx<T>
    {
        protected override void ClearItems()
        {
            // Works from a copy because removing items while enumerating the collection itself
            // would invalidate that enumerator.
            new List<T>(this).ForEach(t => Remove(t));
        }

        protected override void InsertItem(int index, T item)
        {
            // Presence is judged by Contains, and a duplicate insert is dropped without error.
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}
