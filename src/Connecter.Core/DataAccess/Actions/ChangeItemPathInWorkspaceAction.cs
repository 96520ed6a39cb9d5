/*
 * Moves an item's workspace records from one file path to another. ExecuteAsync may first run a
 * separate, saved workspace command that deletes any item already stored at the new path. It then
 * runs a second saved command that moves the item, its image previews, its attributes, and its
 * item and version feedback contexts to the new path. The two commands are awaited in order, so
 * the delete is saved before the rename checks for a clash.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Components.Feedback;

namespace Connecter.DataAccess.Actions
{
    internal class ChangeItemPathInWorkspaceAction
    {
        private readonly IWorkspaceServiceProvider mProvider;
        private readonly ChangeItemPathInWorkspaceActionParams mParams;

        public ChangeItemPathInWorkspaceAction(IWorkspaceServiceProvider provider, ChangeItemPathInWorkspaceActionParams prms)
        {
            mProvider = provider;
            mParams = prms;
        }

        public async Task<ChangeItemPathInWorkspaceResult> ExecuteAsync()
        {
            // The delete runs only when overwriting was requested and the paths differ by more
            // than letter case; for a case-only rename, the entry found at the new path could be
            // the item being renamed. ConfigureAwait(false) lets the continuations run without the
            // captured synchronization context.
            if (mParams.OverwriteIfExists && !IsOnlyCaseDifferentInFilePath())
            {
                await DeleteNewPathEntityIfExistsAsync().ConfigureAwait(false);
            }

            return await ChangeItemPathInWorkspaceAsync().ConfigureAwait(false);
        }

        private bool IsOnlyCaseDifferentInFilePath()
        {
            return mParams.NewItemPath.IsOnlyCaseDifferent(mParams.ItemPath);
        }

        private Task DeleteNewPathEntityIfExistsAsync()
        {
            return mProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                var existing = cmdCtx.ItemsProvider().FindByPath(mParams.NewItemPath, ItemLoadOptions.SkipTags);
                if (existing != null)
                {
                    cmdCtx.DeleteItemEntityFromWorkspace(existing);
                }
            });
        }

        private Task<ChangeItemPathInWorkspaceResult> ChangeItemPathInWorkspaceAsync()
        {
            return mProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges,
                cmdCtx =>
                {
                    return ChangeItemPathInWorkspace(cmdCtx);
                });
        }

        private ChangeItemPathInWorkspaceResult ChangeItemPathInWorkspace(IWorkspaceCommandContext ctx)
        {
            // When overwriting was not requested, or an item still sits at the new path, the whole
            // rename throws rather than leaving two items with one path.
            if (ctx.ItemsProvider().ExistsWithPath(mParams.NewItemPath, false))
            {
                throw new System.InvalidOperationException("Item with the new path already exists");
            }

            // An item entity that is not found gives a null entity in the result, yet previews,
            // attributes and feedback contexts stored under the old path are still moved.
            var itemEntity = UpdateItem(ctx);
            UpdatePreviews(ctx);
            IEnumerable<ItemAttribute> attributes = UpdateAttributes(ctx);
            UpdateFeedbackContexts(ctx);

            return new ChangeItemPathInWorkspaceResult(itemEntity, attributes);
        }
        
        private ItemEntity UpdateItem(IWorkspaceCommandContext ctx)
        {
            var itemEntity = ctx.ItemsProvider().FindByPath(mParams.ItemPath, ItemLoadOptions.SkipTags);
            if (itemEntity != null)
            {
                itemEntity.ChangePath(mParams.NewItemPath);
            }
            return itemEntity;
        }

        private void UpdatePreviews(IWorkspaceCommandContext ctx)
        {
            var previews = ctx.ItemPreviewsProvider().FindImagePreviewsWithPath(mParams.ItemPath);

            foreach (var preview in previews)
            {
                preview.ChangeOriginalPath(mParams.NewItemPath);
            }
        }

        private IEnumerable<ItemAttribute> UpdateAttributes(IWorkspaceCommandContext ctx)
        {
            return ctx.ItemAttributesProvider().UpdateAttributePaths(mParams.ItemPath, mParams.NewItemPath);
        }

        private void UpdateFeedbackContexts(IWorkspaceCommandContext ctx)
        {
            ctx.ItemFeedbackContextsDataProvider().UpdateContextsFilePaths(mParams.ItemPath, mParams.NewItemPath);
            ctx.VersionFeedbackContextsDataProvider().UpdateContextsFilePaths(mParams.ItemPath, mParams.NewItemPath);
        }
    }
}
