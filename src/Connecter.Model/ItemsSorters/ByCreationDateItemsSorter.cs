/*
 * Orders sortable items by creation time; one shared instance is exported for composition as an
 * IItemsSorter and also serves as the comparer.
 */
using System.ComponentModel.Composition;

namespace Connecter.Model.ItemsSorters
{
    using System.Collections.Generic;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsSorter))]
    internal class ByCreationDateItemsSorter : ItemsSorterBase, IComparer<ISortableItem>
    {
        public ByCreationDateItemsSorter()
            : base("Date created", 20d) { }

        public int Compare(ISortableItem x, ISortableItem y)
        {
            // Gives ascending order: negative when x's CreationTime compares lower than y's; a
            // null item throws on member access.
            return x.CreationTime.CompareTo(y.CreationTime);
        }

        public string ID
        {
            get { return "Date created"; }
        }
    }
}
