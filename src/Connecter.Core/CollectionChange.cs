using System.Collections.Generic;
using System.Linq;

namespace Connecter
{
    /// <summary>
    /// Items added to and removed from a collection between two of its states.
    /// </summary>
    public sealed class CollectionChange<T>
    {
        public IEnumerable<T> AddedItems { get; private set; }

        public IEnumerable<T> RemovedItems { get; private set; }

        public bool HasChanges => AddedItems.Any() || RemovedItems.Any();

        public CollectionChange(IEnumerable<T> addedItems, IEnumerable<T> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }
    }

    public static class CollectionChangeExtensions
    {
        /// <summary>
        /// The change that turns <paramref name="items"/> into <paramref name="other"/>: the items
        /// only <paramref name="other"/> has are added, those only <paramref name="items"/> has
        /// are removed (items compared by Equals).
        /// </summary>
        public static CollectionChange<T> DiffWith<T>(this IEnumerable<T> items, IEnumerable<T> other)
        {
            var current = items.ToArray();
            var target = other.ToArray();
            return new CollectionChange<T>(target.Where(i => !current.Contains(i)).ToArray(), current.Where(i => !target.Contains(i)).ToArray());
        }
    }
}
