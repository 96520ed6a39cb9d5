/*
 * Carries the item and the new file name for the rename action. The item is cast to BaseItem,
 * which throws for a non-null IBaseItem of another type.
 */
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.Items
{
    internal class RenameItemInFSActionParams 
    {
        public BaseItem Item { get; private set; }
        public FileName NewFileName { get; private set; }

        public RenameItemInFSActionParams(
            IBaseItem item,
            FileName newFileName)
        {
            Item = (BaseItem)item;
            NewFileName = newFileName;
        }
    }
}
