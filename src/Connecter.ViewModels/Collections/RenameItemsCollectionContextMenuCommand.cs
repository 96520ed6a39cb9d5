/*
 * Context menu command that puts the element the menu targets into rename mode. It is visible only
 * when the context holds a single element.
 */
namespace Connecter.ViewModels.Collections
{
    internal class RenameItemsCollectionContextMenuCommand : ViewModelCommandBase
    {
        private readonly ItemCollectionsViewModel mCollectionsViewModel;

        public RenameItemsCollectionContextMenuCommand(ItemCollectionsViewModel collectionsViewModel)
            : base("Rename", true, true)
        {
            mCollectionsViewModel = collectionsViewModel;
        }

        private ItemsCollectionsContextMenuContext ContextMenuContext
        {
            get { return mCollectionsViewModel.ContextMenuContext; }
        }

        public override void RefreshProperties()
        {
            IsVisible = ContextMenuContext.HasSingleElementOnly;
        }

        protected override void Execute()
        {
            var colVM = ContextMenuContext.Target;
            // Target can be null, in which case nothing happens; EnterRenameMode sets IsInEditMode
            // on the item.
            if (colVM != null)
            {
                colVM.EnterRenameMode();
            }
        }
    }
}
