/*
 * Carries what DeleteSingleItemAction reads: the item to delete, whether to move it to the recycle
 * bin rather than remove it, and the options that can skip confirmation.
 */
namespace Connecter.Model.Items.CopyMoveFiles.Actions
{
    using BusinessObjects;
    internal class DeleteSingleFileActionParams
    {
        public IBaseItem Item { get; private set; }
        public bool MoveToRecycleBin { get; private set; }
        public DeleteItemsActionOptions Options { get; private set; }
        public DeleteSingleFileActionParams(
            IBaseItem item,
            bool moveToRecycleBin,
            DeleteItemsActionOptions options)
        {
            Item = item;
            MoveToRecycleBin = moveToRecycleBin;
            Options = options;
        }
    }
}
