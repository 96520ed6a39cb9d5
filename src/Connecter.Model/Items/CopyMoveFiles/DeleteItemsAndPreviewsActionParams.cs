/*
 * Bundles the items to delete with a flag that chooses recycle bin or permanent removal; both
 * values are set once, in the constructor.
 */
using System.Collections.Generic;
using Connecter.Model.BusinessObjects;
using Connecter.Common;

namespace Connecter.Model.Items.CopyMoveFiles
{
    internal class DeleteItemsAndPreviewsActionParams
    {
        public IEnumerable<IBaseItem> Items { get; private set; }

        public bool MoveToRecycleBin { get; private set; }

        public DeleteItemsAndPreviewsActionParams(IEnumerable<IBaseItem> items, bool moveToRecycleBin)
        {
            // The sequence is stored by reference and not enumerated here.
            Items = items;
            MoveToRecycleBin = moveToRecycleBin;
        }
    }
}
