/*
 * Deletes an item from the workspace, starting from a business item rather than a loaded entity,
 * so the entity is looked up first.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.DataAccess.Actions
{
    internal class DeleteItemFromWorkspaceAction
    {
        private readonly IWorkspaceCommandContext mCmdCtx;
        private readonly DeleteItemFromWorkspaceActionParams mParams;

        private IItemsDataProvider ItemsDataProvider { get { return mCmdCtx.ItemsProvider(); } }
        private IItemAttributesDataProvider ItemAttributesDataProvider { get { return mCmdCtx.ItemAttributesProvider(); } }

        public DeleteItemFromWorkspaceAction(IWorkspaceCommandContext cmdCtx, DeleteItemFromWorkspaceActionParams prms)
        {
            mCmdCtx = cmdCtx;
            mParams = prms;
        }
        
        public void Execute()
        {
            // If an entity is found, deletion goes through the context's
            // DeleteItemEntityFromWorkspace. If not, only the attributes stored under the item's
            // file path are removed, so attributes without an entity are still cleared.
            var itemEntity = ItemsDataProvider.TryGetEntityForItem(mParams.Item, ItemLoadOptions.SkipTags);
            if (itemEntity != null)
            {
                mCmdCtx.DeleteItemEntityFromWorkspace(itemEntity);
            }
            else
            {
                ItemAttributesDataProvider.DeleteAttributesForPath(mParams.Item.FilePath);
            }
        }
    }
}
