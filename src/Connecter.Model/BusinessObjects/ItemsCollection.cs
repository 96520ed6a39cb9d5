using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.Specialized;
using System.Linq;
using Connecter.Model.Items;
using sybelio.ComponentModel;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// A named list of item IDs, optionally in a group. Changes made with a transaction add their
    /// domain event and register undo data so RevertChanges can restore the earlier state.
    /// </summary>
    public sealed class ItemsCollection : NotifyingPropertyChangeObject, IItemsCollection, ITransactionalObject
    {
        private ImmutableList<long> mItemIDs;
        private string mName;
        private IItemsCollectionGroup mGroup;

        public long ID { get; private set; }

        public string Name
        {
            get { return mName; }
            private set
            {
                if (string.Equals(mName, value))
                    return;

                OnPropertyChanging(ItemsCollectionProperties.Name);
                mName = value;
                OnPropertyChanged(ItemsCollectionProperties.Name);
            }
        }

        public IReadOnlyList<long> ItemIDs { get { return mItemIDs; } }

        public IItemsCollectionGroup Group
        {
            get { return mGroup; }
            private set
            {
                if (ReferenceEquals(mGroup, value))
                    return;

                OnPropertyChanging(ItemsCollectionProperties.Group);
                mGroup = value;
                OnPropertyChanged(ItemsCollectionProperties.Group);
            }
        }

        public event NotifyCollectionChangedEventHandler ItemIDsChanged;

        public ItemsCollection(long id, string name)
            : this(id, name, Enumerable.Empty<long>())
        {
        }

        public ItemsCollection(long id, string name, IEnumerable<long> itemIDs)
        {
            ID = id;
            mName = name;
            mItemIDs = itemIDs.Distinct().ToImmutableList();
        }

        /// <summary>
        /// Places the collection in its group while loading; no event, no undo.
        /// </summary>
        public void LoadGroup(ItemsCollectionGroup group)
        {
            group.LoadCollection(this);
            Group = group;
        }

        internal void SetGroup(IItemsCollectionGroup group)
        {
            Group = group;
        }

        public void Rename(ITransaction transaction, string newName)
        {
            var oldName = Name;
            if (string.Equals(oldName, newName))
                return;

            transaction.RegisterChange(this, PropertyChange.Create(this, nameof(Name), oldName));
            Name = newName;
            transaction.AddDomainEvent(new ItemsCollectionRenamed(this, oldName));
        }

        /// <summary>
        /// IDs already in the collection are skipped; nothing is raised when none is new.
        /// </summary>
        public void AddItems(ITransaction transaction, IEnumerable<long> itemIDs)
        {
            var added = itemIDs.Distinct().Where(id => !mItemIDs.Contains(id)).ToArray();
            if (added.Length == 0)
                return;

            transaction.RegisterChange(this, new CollectionPropertyChange<long>(this, added, ids => RemoveItemIDsCore(ids.ToArray())));
            AddItemIDsCore(added);
            transaction.AddDomainEvent(new ItemsAddedToCollection(added, this));
        }

        public void RemoveItemID(ITransaction transaction, long itemID)
        {
            RemoveItemIDs(transaction, new[] { itemID });
        }

        /// <summary>
        /// IDs not in the collection are skipped; nothing is raised when none is removed.
        /// </summary>
        public void RemoveItemIDs(ITransaction transaction, IEnumerable<long> itemIDs)
        {
            var removed = itemIDs.Distinct().Where(id => mItemIDs.Contains(id)).ToArray();
            if (removed.Length == 0)
                return;

            transaction.RegisterChange(this, new CollectionPropertyChange<long>(this, removed, ids => AddItemIDsCore(ids.ToArray())));
            RemoveItemIDsCore(removed);
            transaction.AddDomainEvent(new ItemsRemovedFromCollection(removed, this));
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

        private void AddItemIDsCore(long[] itemIDs)
        {
            OnPropertyChanging(ItemsCollectionProperties.ItemIDs);
            mItemIDs = mItemIDs.AddRange(itemIDs);
            OnPropertyChanged(ItemsCollectionProperties.ItemIDs);

            ItemIDsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, itemIDs));
        }

        private void RemoveItemIDsCore(long[] itemIDs)
        {
            OnPropertyChanging(ItemsCollectionProperties.ItemIDs);
            mItemIDs = mItemIDs.RemoveRange(itemIDs);
            OnPropertyChanged(ItemsCollectionProperties.ItemIDs);

            ItemIDsChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, itemIDs));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
