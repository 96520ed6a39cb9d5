/*
 * Removes one item from every tag it carries: first in the in-memory model, within the action's
 * transaction, and then in the stored workspace. ExecuteCoreAsync untags the item from each of its
 * tags, then starts a workspace command with SaveChanges whose callback finds the item's entity
 * and clears its tags.
 */
using Connecter.DataAccess;
using Connecter.Model.BusinessObjects;
using System;
using System.Threading.Tasks;

namespace Connecter.Model.Items
{
    class UntagItemFromAllTagsAction : ItemsActionBase
    {
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;

        private readonly BaseItem mItem;

        public override string Permissions
        {
            get { return ItemPermissions.RemoveItemsFromTag; }
        }

        public UntagItemFromAllTagsAction(IPermissionsManager permissionsManager, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, UntagItemFromAllTagsActionParams prms)
            : base(transactionManager, permissionsManager, prms.Item)
        {
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mItem = prms.Item;
        }

        protected async override Task ExecuteCoreAsync(ITransaction tx)
        {
            // Model tags are updated first, and the workspace command runs only after every one
            // has been untagged.
            foreach (Tag tag in mItem.GetTags())
            {
                tag.UntagItem(tx, mItem);
            }

            await mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, UntagItemFromAllTags).ConfigureAwait(false);
        }

        private void UntagItemFromAllTags(IWorkspaceCommandContext cmdCtx)
        {
            ItemEntity entity = cmdCtx.TryGetEntityForItem(mItem, ItemLoadOptions.None);
            // An item with no stored entity is skipped; the in-memory untagging still stands
            // without any workspace change.
            if (entity != null)
            {
                entity.UntagFromAllTags();
            }
        }
    }

    class UntagItemFromAllTagsActionParams
    {
        public BaseItem Item { get; private set; }

        public UntagItemFromAllTagsActionParams(IBaseItem item)
        {
            // The cast throws InvalidCastException when the item is not a BaseItem.
            Item = (BaseItem)item;
        }
    }
}
