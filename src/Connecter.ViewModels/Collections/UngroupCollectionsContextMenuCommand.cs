/*
 * Context menu command that removes all collections from the targeted groups through
 * IItemCollectionsManager. It is shown only when the menu targets groups alone and at least one of
 * them contains a collection.
 */
namespace Connecter.ViewModels.Collections
{
    using System.Linq;

    using Connecter.Model.Items;

    using sybelio.Diagnostics;

    internal class UngroupCollectionsContextMenuCommand : ViewModelCommandBase
    {
        private readonly ItemCollectionsViewModel mCollectionsViewModel;

        public UngroupCollectionsContextMenuCommand(ItemCollectionsViewModel collectionsViewModel)
            : base("Ungroup", true, true)
        {
            mCollectionsViewModel = collectionsViewModel;
        }

        private IItemCollectionsManager ItemCollectionsManager
        {
            get { return mCollectionsViewModel.ItemCollectionsManager; }
        }

        private ItemsCollectionsContextMenuContext ContextMenuContext
        {
            get { return mCollectionsViewModel.ContextMenuContext; }
        }

        public override void RefreshProperties()
        {
            IsVisible = ContextMenuContext.HasOnlyGroups && ContextMenuContext.Groups.Any(g => g.Group.Collections.Any());
        }

        protected override async void Execute()
        {
            try
            {
                // The group list is read once at the start. Each removal is awaited before the
                // next, so a failure stops the loop, leaves later groups untouched and is logged
                // below. Because Execute is async void, it returns to its caller at the first
                // await.
                var groups = ContextMenuContext.Groups;

                foreach (ItemCollectionsGroupViewModel group in groups)
                {
                    await ItemCollectionsManager.RemoveAllCollectionsFromGroupAsync(group.Group);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while ungrouping");
            }
        }
    }
}
