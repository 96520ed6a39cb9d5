/*
 * Orders sortable items by size; one shared instance is exported for composition as an
 * IItemsSorter and also serves as the comparer.
 */
using System.ComponentModel.Composition;

namespace Connecter.Model.ItemsSorters
{
    using System.Collections.Generic;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsSorter))]
    internal class ByFileSizeItemsSorter : ItemsSorterBase, IComparer<ISortableItem>
    {
        public ByFileSizeItemsSorter()
            : base("File size", 40d) { }

        public int Compare(ISortableItem x, ISortableItem y)
        {
            // Gives ascending order: negative when x's ItemSize is smaller than y's; a null item
            // throws on member access.
            return x.ItemSize.CompareTo(y.ItemSize);
        }

        public string ID
        {
            get { return "File size"; }
        }
    }
}
