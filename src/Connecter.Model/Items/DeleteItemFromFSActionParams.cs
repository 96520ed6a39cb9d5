/*
 * Carries the item to delete and the recycle-bin choice to DeleteItemFromFSAction; the item must
 * be a BaseItem.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    internal class DeleteItemFromFSActionParams
    {
        public BaseItem Item { get; private set; }
        public bool MoveToRecycleBin { get; private set; }

        public DeleteItemFromFSActionParams(IBaseItem item, bool moveToRecycleBin)
        {
            Item = (BaseItem) item;
            MoveToRecycleBin = moveToRecycleBin;
        }
    }
}
