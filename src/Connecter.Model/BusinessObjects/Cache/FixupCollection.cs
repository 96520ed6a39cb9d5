using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Connecter.Model.BusinessObjects.Cache
{
    public class FixupCollection<T> : ObservableCollection<T>
    {
		protected override void ClearItems()
		{
			// Removing one at a time raises Remove events with OldItems, so owners clear
			// back-links; a Reset carries none. The copy allows removing while iterating.
			new List<T>(this)
				.ForEach(t => Remove(t));
		}

		protected override void InsertItem(int index, T item)
		{
			// Do nothing if the "inserted" item is already in the collection.
			// Otherwise, it would effectively be moved, which is not the behavior we want for some cases like
			// adding entities to a many-to-one relationship.
			if (!Contains(item))
			{
				base.InsertItem(index, item);
			}
		}
	}
}
