/*
 * Context menu command that deletes everything the menu was opened on. On Execute it reads
 * ContextMenuContext.AllElements from the parent view model at that moment and passes them to
 * ItemCollectionsViewModel.DeleteElements; it overrides no visibility rule.
 */
namespace Connecter.ViewModels.Collections
{
    internal class DeleteElementsContextMenuCommand : ViewModelCommandBase
    {
        private readonly ItemCollectionsViewModel mCollectionsViewModel;

        public DeleteElementsContextMenuCommand(ItemCollectionsViewModel collectionsViewModel)
            : base("Delete", true, true)
        {
            mCollectionsViewModel = collectionsViewModel;
        }

        private ItemsCollectionsContextMenuContext ContextMenuContext
        {
            get { return mCollectionsViewModel.ContextMenuContext; }
        }

        protected override void Execute()
        {
            mCollectionsViewModel.DeleteElements(ContextMenuContext.AllElements);
        }
    }
}
