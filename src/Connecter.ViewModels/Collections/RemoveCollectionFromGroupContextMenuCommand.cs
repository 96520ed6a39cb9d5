namespace Connecter.ViewModels.Collections
{
    using System.Collections.Generic;
    using System.Linq;

    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;

    using sybelio.Diagnostics;

    internal class RemoveCollectionFromGroupContextMenuCommand : ViewModelCommandBase
    {
        private readonly ItemCollectionsViewModel mCollectionsViewModel;

        public RemoveCollectionFromGroupContextMenuCommand(ItemCollectionsViewModel collectionsViewModel)
            : base("Remove from group", true, true)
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
            // Visible only when the selection holds collections alone and all of them share one
            // group that is not null.
            if (ContextMenuContext.HasOnlyCollections && AreAllCollectionsFromSameGroup(ContextMenuContext.Collections))
            {
                IsVisible = true;
            }
            else
            {
                IsVisible = false;
            }
        }

        /// <summary>
        /// async void: an exception cannot reach the caller, so everything is caught and logged
        /// here.
        /// </summary>
        protected override async void Execute()
        {
            try
            {
                // We access the property in the calling thread for convenience only - it is guaranteed that 
                // HasOnlyCollections == true, which means all selected elements are collections.
                IReadOnlyList<ItemCollectionViewModel> collections = ContextMenuContext.Collections;

                // The group is also retrieved from the calling thread. This could cause a small problem:
                // Depending on where this command is invoked, the selection might have changed prior to invocation
                // (e.g. in the context menu opening event handler), so the group might no longer be part of the
                // current selection.
                IItemsCollectionGroup group = collections.First().Collection.Group;

                // Collections are passed as an array, so later changes to the selection do not
                // change what is removed.
                await ItemCollectionsManager.RemoveCollectionsFromGroupAsync(group, collections.Select(vm => vm.Collection).ToArray());
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while removing collections from group");
            }
        }

        private bool AreAllCollectionsFromSameGroup(IEnumerable<ItemCollectionViewModel> selectedCollectionVMs)
        {
            // First() throws on an empty sequence, so callers must pass at least one collection.
            var referenceGroup = selectedCollectionVMs.First().Collection.Group;
            if (referenceGroup == null)
            {
                return false;
            }

            foreach (var vm in selectedCollectionVMs)
            {
                // Compared by reference, so two distinct group objects with equal data count as
                // different groups.
                if (!ReferenceEquals(vm.Collection.Group, referenceGroup))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
