/*
 * Context menu command that starts adding a new collection inside a group. It is visible only when
 * the menu was opened on exactly one group, and it reads the current context from the shared
 * ItemCollectionsViewModel each time it is asked.
 */
namespace Connecter.ViewModels.Collections
{
    using System.Linq;

    using Connecter.Model.BusinessObjects;

    internal class CreateNewCollectionContextMenuCommand : ViewModelCommandBase
    {
        private readonly ItemCollectionsViewModel mCollectionsViewModel;

        public CreateNewCollectionContextMenuCommand(ItemCollectionsViewModel collectionsViewModel)
            : base("New collection", true, true)
        {
            mCollectionsViewModel = collectionsViewModel;
        }

        private ItemsCollectionsContextMenuContext ContextMenuContext
        {
            get { return mCollectionsViewModel.ContextMenuContext; }
        }

        public override void RefreshProperties()
        {
            IsVisible = ContextMenuContext.HasOnlySingleGroup;
        }

        protected override void Execute()
        {
            // FirstOrDefault yields null when Groups is empty, and then nothing happens. Otherwise
            // the group is expanded before BeginAddNewCollection is called on it.
            var group = ContextMenuContext.Groups.FirstOrDefault();
            if (group != null)
            {
                group.IsCollapsed = false;
                mCollectionsViewModel.BeginAddNewCollection(group);
            }
        }
    }
}
