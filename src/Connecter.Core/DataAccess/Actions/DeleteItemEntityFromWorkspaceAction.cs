/*
 * Removes one item entity and the records tied to it within a workspace command context: its
 * previews, the entity itself, and the attributes stored under its file path.
 */
using Connecter.Model;
using System.Linq;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.DataAccess.Actions
{
    internal class DeleteItemEntityFromWorkspaceAction
    {
        private readonly IWorkspaceCommandContext mCmdCtx;
        private readonly DeleteItemEntityFromWorkspaceActionParams mParams;

        private IItemsDataProvider ItemsDataProvider { get { return mCmdCtx.ItemsProvider(); } }
        private IItemPreviewsDataProvider ItemPreviewsDataProvider { get { return mCmdCtx.ItemPreviewsProvider(); } }
        private IItemAttributesDataProvider ItemAttributesDataProvider { get { return mCmdCtx.ItemAttributesProvider(); } }

        public DeleteItemEntityFromWorkspaceAction(IWorkspaceCommandContext cmdCtx, DeleteItemEntityFromWorkspaceActionParams prms)
        {
            mCmdCtx = cmdCtx;
            mParams = prms;
        }

        public void Execute()
        {
            // ToArray copies the preview collection, so the delete call gets a fixed array that
            // does not depend on later changes to the entity's Previews. Attributes are matched by
            // path, so they are removed even after the entity is deleted.
            ItemPreviewsDataProvider.Delete(mParams.ItemEntity.Previews.ToArray());
            ItemsDataProvider.Delete(mParams.ItemEntity);
            ItemAttributesDataProvider.DeleteAttributesForPath(mParams.ItemEntity.GetFilePath());
        }
    }
}
