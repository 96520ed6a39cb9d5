/*
 * Merges a catalogued source item into a target item within one transaction.
 * PerformValidationsAsync first rejects a source that is not catalogued, has versions, or has
 * feedback contexts. The catalogued data is merged on the domain objects, and the result goes to a
 * workspace command. That command moves the source entity's data into the target entity, transfers
 * previews and attributes, deletes the source entity and attributes, and repoints preview paths.
 * The source is then uncatalogued, the transferred previews and attributes are applied to the
 * target, and the merge is announced as an event and a message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Model.Items
{
    internal class MergeItemsAction : ItemsActionBase
    {
		#region Fields

        private readonly IFileSystem mFileSystem;
		private readonly IItemsFactory mItemsFactory;
		private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
		private readonly BaseItem mSourceItem;
		private readonly BaseItem mTargetItem;
		
		#endregion
        
        public override string Permissions
        {
            get
            {
                return ItemPermissions.MergeItems;
            }
        }

        /// <summary>
        /// Both items go to the base as one array, so the action covers the source and the target;
        /// prms is dereferenced here and must not be null.
        /// </summary>
        public MergeItemsAction(IFileSystem fileSystem, IItemsFactory itemsFactory, IPermissionsManager permissionsMnaager, ITransactionManager transactionManager, IWorkspaceServiceProvider workspaceServiceProvider, MergeItemsActionParams prms)
			: base(transactionManager, permissionsMnaager, new[] { prms.SourceItem, prms.TargetItem })
		{
			mFileSystem = fileSystem;
			mItemsFactory = itemsFactory;
			mWorkspaceServiceProvider = workspaceServiceProvider;
			mSourceItem = prms.SourceItem;
			mTargetItem = prms.TargetItem;
		}

		protected override async Task ExecuteCoreAsync(ITransaction tx)
		{
			// Validation runs before the try, so a rejected merge skips the missing-file refresh
			// in the finally block.
			await PerformValidationsAsync().ConfigureAwait(false);
			try
			{
				// The tag results from merging the domain data are passed to ItemEntityMerger so
				// the workspace entities are merged with the same outcome.
				var tagItemResults = mTargetItem.MergeCataloguedDataWith(tx, mSourceItem);
				await MergetItemEntitiesInWorkspaceAsync(tx, tagItemResults).ConfigureAwait(false);
				mSourceItem.Uncatalogue(tx);
				mSourceItem.ClearAttributes(tx);
				// Only a target already flagged with custom previews receives the source's
				// previews; mTransferedPreviews is empty unless the workspace command above has
				// assigned it.
				if (mTargetItem.PreviewsState.HasFlag(ItemPreviewsState.HasCustomPreviews))
				{
					mTargetItem.AddNewCustomPreviews(tx, mItemsFactory.CreatePreviews(mTransferedPreviews));
				}
				mTransferedAttributes.UpdateItem(mTargetItem);
				tx.AddDomainEvent(new ItemsMerged(mSourceItem, mTargetItem));
				MessageBus.SendMessage(new ItemsMergedMessage(tx, mSourceItem, mTargetItem));
			}
			finally
			{
				// Runs whether the merge succeeded or threw, so each item's missing-file flag
				// matches the file system afterwards.
				mSourceItem.IsFileMissingInFS = !mFileSystem.FileExists(mSourceItem.FilePath);
				if (mTargetItem != null)
				{
					mTargetItem.IsFileMissingInFS = !mFileSystem.FileExists(mTargetItem.FilePath);
				}
			}
		}

	    private async Task PerformValidationsAsync()
	    {
			if (!mSourceItem.IsCatalogued) throw new InvalidOperationException("Cannot merge non catalogued item");
            // A source with any stored versions in the workspace is refused with a UserException
            // rather than an InvalidOperationException.
            if (await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemVersionsProvider().HasVersionsForItem(mSourceItem.ID)).ConfigureAwait(false))
                throw new UserException("Cannot merge versioned items");
            
            if(await mWorkspaceServiceProvider.StartWorkspaceQueryAsync(ctx => ctx.ItemFeedbackContextsDataProvider().HasContextsForItem(mSourceItem.ID)))
                throw new UserException("Cannot merge items with feedback");		    
	    }

		private Task MergetItemEntitiesInWorkspaceAsync(ITransaction tx, IEnumerable<TagItemsResult> tagItemResults)
		{
			// SaveChanges makes the workspace persist the entity merge, deletions and path updates
			// done inside the lambda.
			return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
			{
				MergeItemEntitiesInWorkspace(tx, cmdCtx, tagItemResults);
			});
		}

		private void MergeItemEntitiesInWorkspace(ITransaction tx, IWorkspaceCommandContext cmdCtx, IEnumerable<TagItemsResult> tagItemResults)
		{
			var itemsDataProvider = cmdCtx.ItemsProvider();
			var attributesDataProvider = cmdCtx.ItemAttributesProvider();
			if (!itemsDataProvider.ExistsWithPath(mSourceItem.FilePath))
			{
				throw new InvalidOperationException("Cannot merge with non catalogued item");
			}
			var sourceItemEntity = itemsDataProvider.FindByID(mSourceItem.ID, ItemLoadOptions.None);
			var targetItemEntity = itemsDataProvider.FindByID(mTargetItem.ID, ItemLoadOptions.None);			
			var previewMergeResult = ItemEntityMerger.MergeItemEntities(cmdCtx, sourceItemEntity, targetItemEntity, tagItemResults);
			var sourceFilePath = mSourceItem.FilePath;
			// The source attributes are looked up before TransferAttributes runs, and this
			// captured set is what gets deleted below.
			var attrs = attributesDataProvider.FindAttributes(sourceFilePath);
			mTransferedPreviews = previewMergeResult.TransferedPreviews;
			mTransferedAttributes = attributesDataProvider.TransferAttributes(sourceFilePath, mTargetItem.FilePath);
			// The source entity is deleted only after its previews and attributes have been handed
			// to the target.
			itemsDataProvider.Delete(sourceItemEntity);
			attributesDataProvider.Delete(attrs);
			UpdatePreviewPaths(cmdCtx);
		}

		/// <summary>
		/// Assigned inside the workspace command and read by ExecuteCoreAsync after that command
		/// completes; starts empty so the read never sees null.
		/// </summary>
		private IEnumerable<PreviewEntity> mTransferedPreviews = Enumerable.Empty<PreviewEntity>();

		private IEnumerable<ItemAttribute> mTransferedAttributes = Enumerable.Empty<ItemAttribute>();

		private void UpdatePreviewPaths(IWorkspaceCommandContext cmdCtx)
		{
			// Previews still recorded under the source path are repointed to the target path,
			// because the source entity no longer exists.
			var entities = cmdCtx.ItemPreviewsProvider().FindImagePreviewsWithPath(mSourceItem.FilePath);
			foreach (var previewEntity in entities)
			{
				previewEntity.ChangeOriginalPath(mTargetItem.FilePath);
			}
		}
	}
}
