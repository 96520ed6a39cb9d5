using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
using Connecter.Model.Items;
using sybelio.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// A named group of item collections. Adding or removing a collection also sets or clears the
    /// collection's Group; with a transaction the domain event and undo data are registered.
    /// </summary>
    public sealed class ItemsCollectionGroup : NotifyingPropertyChangeObject, IItemsCollectionGroup, ITransactionalObject
    {
        private ImmutableList<ItemsCollection> mCollections = ImmutableList<ItemsCollection>.Empty;
        private string mName;

        public long ID { get; private set; }

        public string Name
        {
            get { return mName; }
            private set
            {
                if (string.Equals(mName, value))
                    return;

                OnPropertyChanging(ItemsCollectionGroupProperties.Name);
                mName = value;
                OnPropertyChanged(ItemsCollectionGroupProperties.Name);
            }
        }

        public IEnumerable<IItemsCollection> Collections { get { return mCollections; } }

        public event NotifyCollectionChangedEventHandler CollectionsChanged;

        public ItemsCollectionGroup(long id, string name)
        {
            ID = id;
            mName = name;
        }

        public void Rename(ITransaction transaction, string newName)
        {
            if (string.Equals(Name, newName))
                return;

            transaction.RegisterChange(this, PropertyChange.Create(this, nameof(Name), Name));
            Name = newName;
        }

        /// <summary>
        /// Used while loading: the collection joins the group with no event and no undo.
        /// </summary>
        internal void LoadCollection(ItemsCollection collection)
        {
            if (!mCollections.Contains(collection))
                AddCollectionsCore(new[] { collection });
        }

        public void AddCollection(ITransaction transaction, ItemsCollection collection)
        {
            if (mCollections.Contains(collection))
                return;

            transaction.RegisterChange(this, new CollectionPropertyChange<ItemsCollection>(this, new[] { collection }, c => RemoveCollectionsCore(c.ToArray())));
            AddCollectionsCore(new[] { collection });
            transaction.AddDomainEvent(new ItemsCollectionAddedToGroup(collection));
        }

        public void RemoveCollection(ITransaction transaction, ItemsCollection collection)
        {
            RemoveCollections(transaction, new[] { collection });
        }

        /// <summary>
        /// Collections not in the group are skipped.
        /// </summary>
        public void RemoveCollections(ITransaction transaction, IEnumerable<ItemsCollection> collections)
        {
            var removed = collections.Where(c => mCollections.Contains(c)).Distinct().ToArray();
            if (removed.Length == 0)
                return;

            transaction.RegisterChange(this, new CollectionPropertyChange<ItemsCollection>(this, removed, c => AddCollectionsCore(c.ToArray())));
            RemoveCollectionsCore(removed);

            foreach (var collection in removed)
                transaction.AddDomainEvent(new ItemsCollectionRemovedFromGroup(collection, this));
        }

        void ITransactionalObject.RevertChanges(IReadOnlyList<object> changes)
        {
            for (int i = changes.Count - 1; i >= 0; i--)
            {
                var change = changes[i] as EntityChange;
                if (change != null)
                    change.Apply();
            }
        }

        private void AddCollectionsCore(ItemsCollection[] collections)
        {
            OnPropertyChanging(ItemsCollectionGroupProperties.Collections);
            mCollections = mCollections.AddRange(collections);
            OnPropertyChanged(ItemsCollectionGroupProperties.Collections);

            foreach (var collection in collections)
                collection.SetGroup(this);

            CollectionsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, collections));
        }

        private void RemoveCollectionsCore(ItemsCollection[] collections)
        {
            OnPropertyChanging(ItemsCollectionGroupProperties.Collections);
            mCollections = mCollections.RemoveRange(collections);
            OnPropertyChanged(ItemsCollectionGroupProperties.Collections);

            foreach (var collection in collections)
                collection.SetGroup(null);

            CollectionsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, collections));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
