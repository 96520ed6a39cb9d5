namespace sybelio.Collections
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// An ObservableCollection that adds and removes ranges with one change notification per range
    /// instead of one per item.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public ObservableCollectionEx()
        {
        }

        public ObservableCollectionEx(IEnumerable<T> collection)
            : base(collection)
        {
        }

        /// <summary>
        /// Adds the items at the end and raises a single Add notification listing them.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            CheckReentrancy();

            var addedItems = items.ToList();
            if (addedItems.Count == 0)
                return;

            int startIndex = Count;
            AddRangeCore(addedItems);

            OnCountChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addedItems, startIndex));
        }

        /// <summary>
        /// Removes the items found in the collection and raises a single Remove notification
        /// listing those actually removed.
        /// </summary>
        public void RemoveRange(IEnumerable<T> items)
        {
            CheckReentrancy();

            var removedItems = RemoveRangeCore(items.ToList());
            if (removedItems.Count == 0)
                return;

            OnCountChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItems));
        }

        /// <summary>
        /// Removes itemsToRemove, then adds itemsToAdd, and raises a single Reset notification, so
        /// views (a ListCollectionView takes no multi-item Add or Remove) re-read the whole
        /// collection.
        /// </summary>
        public void AddRemoveRange(IEnumerable<T> itemsToAdd, IEnumerable<T> itemsToRemove)
        {
            CheckReentrancy();

            // Both sequences are taken before anything changes, so a sequence built from this
            // collection stays valid.
            var toRemove = itemsToRemove.ToList();
            var toAdd = itemsToAdd.ToList();

            var removedItems = RemoveRangeCore(toRemove);
            AddRangeCore(toAdd);
            if (removedItems.Count == 0 && toAdd.Count == 0)
                return;

            OnCountChanged();
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void RemoveFirst()
        {
            RemoveAt(0);
        }

        protected virtual void AddRangeCore(IEnumerable<T> addedItems)
        {
            foreach (var item in addedItems)
                Items.Add(item);
        }

        /// <summary>
        /// Returns the items that were in the collection and got removed.
        /// </summary>
        protected virtual IList RemoveRangeCore(IEnumerable<T> removedItems)
        {
            var removed = new List<T>();

            foreach (var item in removedItems)
            {
                if (Items.Remove(item))
                    removed.Add(item);
            }

            return removed;
        }

        private void OnCountChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        }
    }
}
