using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public class FixupCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Removing items one at a time raises a Remove notification for each item instead of a
        /// single Reset.
        /// </summary>
        protected override void ClearItems()
        {
        // Need to do ToList first as Remove requires the collection be stable.
            new List<T>(this).ForEach(t => Remove(t));
        }

        /// <summary>
        /// Duplicates are skipped silently, so adding an item already present raises no change
        /// event.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            if (!Contains(item))
            {
                base.InsertItem(index, item);
            }
        }
    }
}
