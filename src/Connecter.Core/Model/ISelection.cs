/*
 * Declares a generic selection of items with queries and single and bulk edits. Its Changing,
 * Changed and AfterChangedRaised events surround a change, and the latter two carry the old and
 * new item sets.
 */
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model
{
    public interface ISelection<TItem>
    {
        int Count { get; }

        bool HasItems { get; }

        IEnumerable<TItem> Items { get; }

        event System.EventHandler Changing;

        event OldNewValueEventHandler<IEnumerable<TItem>> Changed;

        event OldNewValueEventHandler<IEnumerable<TItem>> AfterChangedRaised;

        bool IsSelected(TItem item);

        void Add(TItem item);

        void Remove(TItem item);

        void RemoveRange(IEnumerable<TItem> items);

        void SetSelection(TItem item);

        void SetSelection(IEnumerable<TItem> items);

        /// <summary>
        /// Takes a single item, like the single-item SetSelection overload.
        /// </summary>
        void ChangeSelectionTo(TItem item);

        void Clear();

        IAtomicAddRemoveHelper<TItem> BeginAddRemove();
    }
}
