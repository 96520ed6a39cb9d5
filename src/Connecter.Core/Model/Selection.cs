/*
 * Tracks an ordered selection of items and notifies listeners of every real change. Each Selection
 * mutator first checks whether the call would change anything and returns silently if not;
 * otherwise it raises Changing, swaps in a new immutable array, then raises Changed and
 * AfterChangedRaised with the old and new values. For batched edits, BeginAddRemove raises
 * Changing at once and returns an AtomicAddRemoveHelper over a hash-set copy of the selection; its
 * Dispose applies the queued removals and additions and calls back into the Selection, which
 * stores the result and raises the changed events. If nothing was queued, Dispose calls nothing,
 * so that Changing has no matching Changed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;


using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Connecter.IO;

using sybelio;

namespace Connecter.Model
{
    /// <summary>
    /// Queues edits in two sets and leaves the target set untouched until Dispose, which applies
    /// them in one step and reports before and after snapshots to the callback.
    /// </summary>
    public class AtomicAddRemoveHelper<T> : IAtomicAddRemoveHelper<T>
    {
        public AtomicAddRemoveHelper(HashSet<T> affectedList, Action<ICollection<T>, ICollection<T>> onAffectedCollectionChanged)
        {
            this.mAffectedList = affectedList;
            this.mOnAffectedCollectionChanged = onAffectedCollectionChanged;
            this.mAddedObjects = new HashSet<T>();
            this.mRemovedObjects = new HashSet<T>();
        }

        public void Add(T obj)
        {
            // A pending Remove of the same item is kept; because removals are applied first and
            // additions second, Remove followed by Add leaves the item present.
            mAddedObjects.Add(obj);
        }

        public void Add(IList<T> objs)
        {
            for(int i = 0; i < objs.Count; ++i)
            {
                this.Add(objs[i]);
            }
        }

        public void Add(IEnumerable<T> objs)
        {
            foreach(var o in objs)
            {
                this.Add(o);
            }
        }

        public void Remove(T obj)
        {
            this.mAddedObjects.Remove(obj);
            this.mRemovedObjects.Add(obj);
        }

        public void Remove(IList<T> objs)
        {
            for (int i = 0; i < objs.Count; ++i)
            {
                this.Remove(objs[i]);
            }
        }

        public void Remove(IEnumerable<T> objs)
        {
            foreach (var o in objs)
            {
                this.Remove(o);
            }
        }

        public void Dispose()
        {
            this.ApplyChanges();
        }

        private void ApplyChanges()
        {
            int added = this.mAddedObjects.Count;
            int removed = this.mRemovedObjects.Count;

            // Example: Remove(x) for an x not in the set gives removed = 1, so the callback still
            // fires, with old and new snapshots that are equal.
            if (added == 0 && removed == 0)
                return;

            // Copied into fresh arrays so the callback gets snapshots that later edits to the set
            // do not alter.
            var oldState = new T[this.mAffectedList.Count];
            this.mAffectedList.CopyTo(oldState);

            // Removals run before additions; Remove drops a pending Add of the same item, so the
            // last call on an item decides whether it ends up in the set.
            if (removed > 0)
            {
                this.mAffectedList.RemoveRange(this.mRemovedObjects);
            }

            if (added > 0)
            {
                this.mAffectedList.AddRange(this.mAddedObjects);
            }

            var newState = new T[this.mAffectedList.Count];
            this.mAffectedList.CopyTo(newState);
         
            this.mOnAffectedCollectionChanged(oldState, newState);

        }

        private readonly HashSet<T> mAffectedList;
        private readonly Action<ICollection<T>, ICollection<T>> mOnAffectedCollectionChanged;
        private readonly HashSet<T> mAddedObjects;
        private readonly HashSet<T> mRemovedObjects;
    }

    public class Selection<TItem> : ISelection<TItem>
    {
        public event EventHandler Changing;
        public event OldNewValueEventHandler<IEnumerable<TItem>> Changed;
        public event OldNewValueEventHandler<IEnumerable<TItem>> AfterChangedRaised;

        

        /// <summary>
        /// Starts as Empty, not default, because Length and Contains on a default ImmutableArray
        /// throw; each change replaces the array, so old values given to handlers never change.
        /// </summary>
        private ImmutableArray<TItem> mSelectedItems = ImmutableArray<TItem>.Empty;


        public int Count
        {
            get
            {
                return mSelectedItems.Length;
            }
        }

        public bool HasItems
        {
            get
            {
                return this.Count > 0;
            }
        }

        public IEnumerable<TItem> Items
        {
            get
            {
                return this.mSelectedItems;
            }
        }

        public bool IsSelected(TItem item)
        {
            return this.mSelectedItems.Contains(item);
        }

        public void ChangeSelectionTo(TItem item)
        {
            // The early return applies only when the selection is exactly this one item. An empty
            // selection gives default, which skips the early return.
            var previousSelection = this.mSelectedItems.FirstOrDefault();
            if(this.mSelectedItems.Length == 1 && previousSelection != null && previousSelection.Equals(item))
            {
                return;
            }

            this.OnSelectionChanging();

            var oldValue = this.mSelectedItems;
            this.mSelectedItems = ImmutableArray.Create(item);
            this.OnSelectionChanged(oldValue, this.mSelectedItems);
        }

        public void Add(TItem item)
        {
            if (this.mSelectedItems.Contains(item))
            {
                return;
            }

            this.OnSelectionChanging();

            var oldValue = this.mSelectedItems;
            this.mSelectedItems = this.mSelectedItems.Add(item);
            this.OnSelectionChanged(oldValue, this.mSelectedItems);
        }

        public void Remove(TItem item)
        {
            if (!this.mSelectedItems.Contains(item))
            {
                return;
            }

            this.OnSelectionChanging();

            var oldValue = this.mSelectedItems;
            this.mSelectedItems = this.mSelectedItems.Remove(item);
            this.OnSelectionChanged(oldValue, this.mSelectedItems);
        }

        public void RemoveRange(IEnumerable<TItem> items)
        {
            var rangeRemoved = this.mSelectedItems.RemoveRange(items);
            // Length alone shows whether anything was removed, since RemoveRange only shortens the
            // array when at least one of the items is present.
            if(rangeRemoved.Length == this.mSelectedItems.Length)
            {
                return;
            }

            this.OnSelectionChanging();

            var oldValue = this.mSelectedItems;
            this.mSelectedItems = rangeRemoved;
            this.OnSelectionChanged(oldValue, this.mSelectedItems);
        }

        public void SetSelection(TItem item)
        {
            this.SetSelection(new[] { item });
        }

        public void SetSelection(IEnumerable<TItem> items)
        {
            // Order matters: the same items in another order count as a change. items is
            // enumerated twice, by SequenceEqual and by ToImmutableArray.
            if (this.mSelectedItems.SequenceEqual(items))
            {
                return;
            }

            this.OnSelectionChanging();

            var oldValue = this.mSelectedItems;
            this.mSelectedItems = items.ToImmutableArray();
            this.OnSelectionChanged(oldValue, this.mSelectedItems);
        }

        public void Clear()
        {
            if(this.mSelectedItems.Length == 0)
            {
                return;
            }
                
            this.OnSelectionChanging();
            var oldValue = this.mSelectedItems;
            this.mSelectedItems = ImmutableArray<TItem>.Empty;
            this.OnSelectionChanged(oldValue, this.mSelectedItems);
        }

        public IAtomicAddRemoveHelper<TItem> BeginAddRemove()
        {
            this.OnSelectionChanging();
            // The helper edits a HashSet copy, so duplicates collapse and the earlier order is not
            // kept once the batch is applied; mSelectedItems stays as it is until then.
            return new AtomicAddRemoveHelper<TItem>(this.mSelectedItems.ToHashSet(), this.OnAtomicSelectionFinished);
        }

        private void OnSelectionChanging()
        {
            var handler = this.Changing;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnAtomicSelectionFinished(ICollection<TItem> oldValue, ICollection<TItem> newValue)
        {
            // The old value passed on is the helper's array copy of its set, not the previous
            // ImmutableArray, so its order can differ from the old selection.
            this.mSelectedItems = newValue.ToImmutableArray();
            this.OnSelectionChanged(oldValue, newValue);
        }

        private void OnSelectionChanged(ICollection<TItem> oldvalue, ICollection<TItem> newvalue)
        {
            // All Changed handlers run before any AfterChangedRaised handler; each event gets its
            // own args object over the same old and new collections.
            var handler = this.Changed;
            if (handler != null)
            {
                handler(this, new OldNewValueEventArgs<IEnumerable<TItem>>(oldvalue, newvalue));
            }

            var handler2 = this.AfterChangedRaised;
            if (handler2 != null)
            {
                handler2(this, new OldNewValueEventArgs<IEnumerable<TItem>>(oldvalue, newvalue));
            }
        }
    }
}
