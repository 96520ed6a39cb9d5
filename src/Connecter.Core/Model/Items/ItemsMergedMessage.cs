/*
 * Message naming the source and target items of a merge within a transaction; all three values are
 * fixed at construction.
 */
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    public sealed class ItemsMergedMessage : IMessage
    {
        public ItemsMergedMessage(ITransaction transaction, IBaseItem sourceItem, IBaseItem targetItem)
        {
            Transaction = transaction;
            SourceItem = sourceItem;
            TargetItem = targetItem;
        }

        public ITransaction Transaction { get; }
        public IBaseItem SourceItem { get; private set; }
        public IBaseItem TargetItem { get; private set; }
    }
}
