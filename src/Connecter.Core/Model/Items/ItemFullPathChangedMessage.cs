/*
 * Message carrying an item whose full path has changed, its previous path, and the transaction the
 * change belongs to, so handlers can relate the old location to the new one.
 */
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.Model.Items
{
    public sealed class ItemFullPathChangedMessage : IMessage
    {
        public ItemFullPathChangedMessage(ITransaction transaction, IBaseItem item, FilePath oldItemPath)
        {
            Transaction = transaction;
            Item = item;
            OldItemPath = oldItemPath;
        }

        public ITransaction Transaction { get; private set; }
        public IBaseItem Item { get; private set; }
        public FilePath OldItemPath { get; private set; }
    }
}
