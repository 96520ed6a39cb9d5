/*
 * Orders sortable items by file name; one shared instance is exported for composition as an
 * IItemsSorter and also serves as the comparer.
 */
using System.ComponentModel.Composition;

namespace Connecter.Model.ItemsSorters
{
    using System.Collections.Generic;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsSorter))]
    internal class ByNameItemsSorter : ItemsSorterBase, IComparer<ISortableItem>
    {
        public ByNameItemsSorter()
            : base("Name", 10d) { }

        public int Compare(ISortableItem x, ISortableItem y)
        {
            // Only the file-name part of each path is compared, so the folders play no part; the
            // sign comes straight from NaturalSortOrder.StrCmpLogicalW.
            return NaturalSortOrder.StrCmpLogicalW(x.FilePath.FileName.Value, y.FilePath.FileName.Value);
        }

        public string ID
        {
            get { return "Name"; }
        }
    }
}
