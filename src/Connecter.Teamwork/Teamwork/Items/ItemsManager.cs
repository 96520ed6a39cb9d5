/*
 * Turns item changes in a workspace into workspace events and records them through the command
 * context's IWorkspaceEventsDataProvider. It also refreshes the items' file-missing flags after a
 * file is renamed on disk. Base-class hook overrides cover tagging, untagging, path, description
 * and rating changes, and two message-bus handlers cover merges and preview reordering. Each of
 * these builds one event and adds it as a one-element array. The rename handler runs inside a
 * concurrent transaction, logs and swallows any error, and commits only when no exception is
 * thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.DataAccess;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Teamwork.DataAccess;
using sybelio.Diagnostics;
using sybelio.IO;
using ItemEntity = Connecter.Model.BusinessObjects.ItemEntity;

namespace Connecter.Teamwork.Items
{
    /// <summary>
    /// The shared creation policy gives one instance per MEF container, so the message handlers are
    /// registered once per container.
    /// </summary>
    [Export(typeof(IItemsManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ItemsManager : ItemsManagerBase
    {
        [ImportingConstructor]
        public ItemsManager(
            IItemsCache itemsCache,
            IFileSystem fileSystem,
            IItemsFactory itemsFactory,
            ICachedFileInfoDataProvider cachedFileInfoProvider,
            IMaxFilesManager maxFilesManager,
            IPermissionsManager permissionsManager,
            IWorkspaceServiceProvider workspaceServiceProvider,
            ITransactionManager transactionManager,
            IItemAttributesContainer itemAttributesContainer,
            ICataloguedItemsContainer cataloguedItemsContainer,
            IConcurrencyManager concurrencyManager,
            IItemsActionExecutionManager actionExecutionManager,
            IItemPathChangeService itemPathChangeService)
            : base(itemsCache, fileSystem, itemsFactory, permissionsManager, cachedFileInfoProvider, maxFilesManager, workspaceServiceProvider, transactionManager, itemAttributesContainer, cataloguedItemsContainer, concurrencyManager, actionExecutionManager, itemPathChangeService)
        {
            // Neither handler uses instance state for its output; each writes to the command
            // context that the message carries.
            MessageBus.RegistedMessageHandler<ItemsMergedInWorkspaceMessage>(OnItemsMergedInWorkspaceMessageHandler);
            MessageBus.RegistedMessageHandler<ItemPreviewsOrderingChangedMessage>(OnItemPreviewsOrderingChangedMessageHandler);
        }

        /// <summary>
        /// Records one ItemsAddedToCategory event keyed by the tag's Guid. Besides the tagged
        /// items' paths and info, it carries the categories built from TagsWithRemovedItems.
        /// </summary>
        protected override void OnItemsTagged(IWorkspaceCommandContext commandContext, TagItemsInWorkspaceResult tagItemsResult)
        {
            // Paths may be null, hence string?[]. ToArray makes the event hold fixed arrays rather
            // than lazy queries over the result.
            string?[] taggedItemsFullPaths = tagItemsResult.TaggedItems.Select(i => i.FullPath).ToArray();
            var itemsInfo = tagItemsResult.TaggedItems.Select(i => WorkspaceEventItemInfo.FromItem(i)).ToArray();
            var categoriesInfo = tagItemsResult.TagsWithRemovedItems.Select(t => WorkspaceEventCategoryInfo.FromTag(t)).ToArray();
            commandContext.GetDataProvider<IWorkspaceEventsDataProvider>().Add(new[] { new ItemsAddedToCategoryWorkspaceEvent(tagItemsResult.Tag.Guid, taggedItemsFullPaths, itemsInfo, categoriesInfo) });
        }

        /// <summary>
        /// Counterpart of OnItemsTagged, with no category list. Items is enumerated once per array,
        /// so the sequence must yield the same items each time.
        /// </summary>
        protected override void OnItemsUntagged(IWorkspaceCommandContext commandContext, System.Collections.Generic.IEnumerable<ItemEntity> items, TagEntity tagEntity)
        {
            string?[] fullPaths = items.Select(i => i.FullPath).ToArray();
            var itemsInfo = items.Select(i => WorkspaceEventItemInfo.FromItem(i)).ToArray();
            commandContext.GetDataProvider<IWorkspaceEventsDataProvider>().Add(new[] { new ItemsRemovedFromCategoryWorkspaceEvent(tagEntity.Guid, fullPaths, itemsInfo) });
        }

        protected override void OnItemFullPathChanged(IWorkspaceCommandContext commandContext, ItemPathChange change)
        {
            // The arguments are the Guid, the old path as the item's locator, the property name
            // FullPath, then the new value and the old value. The old path therefore appears
            // twice, matching the order used for description changes.
            var workspaceEvt = new ItemChangedWorkspaceEvent(change.ItemGuid, change.OldItemPath.FullPath, nameof(ItemEntity.FullPath), change.NewItemPath.FullPath, change.OldItemPath.FullPath);
            commandContext.GetDataProvider<IWorkspaceEventsDataProvider>().Add(new[] { workspaceEvt });
        }

        protected override void OnItemDescriptionChanged(IWorkspaceCommandContext commandContext, ItemDescriptionChange change)
        {
            // The current item path locates the item, followed by the Description property name,
            // the new value and the old value.
            ItemChangedWorkspaceEvent workspaceEvt = new ItemChangedWorkspaceEvent(change.ItemGuid, change.ItemPath.FullPath, nameof(ItemEntity.Description), change.NewDescription, change.OldDescription);
            commandContext.GetDataProvider<IWorkspaceEventsDataProvider>().Add(new[] { workspaceEvt });
        }

        protected override void OnItemRatingChanged(IWorkspaceCommandContext commandContext, ItemEntity entity, ItemRatingChange change)
        {
            // Unlike the other item events, the path comes before the Guid, and the ratings are
            // given old first, then new.
            var workspaceEvt = new ItemRatingChangedWorkspaceEvent(entity.FullPath, entity.Guid, change.OldRating, change.NewRating);
            commandContext.GetDataProvider<IWorkspaceEventsDataProvider>().Add(new[] { workspaceEvt });
        }

        /// <summary>
        /// Arrives through the message bus rather than a base override. The event captures ID,
        /// Guid, path and description for both the source item and the target item.
        /// </summary>
        private void OnItemsMergedInWorkspaceMessageHandler(ItemsMergedInWorkspaceMessage message)
        {
            var srcItem = message.SourceItem;
            var srcItemInfo = new ItemsMergedWorkspaceEventItemInfo(srcItem.ID, srcItem.Guid, srcItem.FullPath, srcItem.Description);
            var targetItem = message.TargetItem;
            var targetItemInfo = new ItemsMergedWorkspaceEventItemInfo(targetItem.ID, targetItem.Guid, targetItem.FullPath, targetItem.Description);

            message.CommandContext.GetDataProvider<IWorkspaceEventsDataProvider>().Add(new[] { new ItemsMergedWorkspaceEvent(srcItemInfo, targetItemInfo) });
        }

        private void OnItemPreviewsOrderingChangedMessageHandler(ItemPreviewsOrderingChangedMessage message)
        {
            // The preview's Index is read when the handler runs and serves as the new position
            // next to OldPosition.
            var changes = message.Changes.Select(c => new PreviewPositionChange(c.Preview.ID, c.Preview.Guid, c.OldPosition, c.Preview.Index)).ToArray();
            message.CommandContext.GetDataProvider<IWorkspaceEventsDataProvider>().Add(new[] { new ItemPreviewsOrderingChangedWorkspaceEvent(message.Item.Guid, message.Item.FilePath.FullPath, changes) });
        }
        
        /// <summary>
        /// Handles a file renamed on disk. If the item's FileName equals newFileName, the name is
        /// rewritten through the transaction. Otherwise the factory supplies the item for the new
        /// path in the same directory, and the original item is left unchanged.
        /// </summary>
        protected override async Task HandleItemRenamedInFSAsnc(BaseItem item, string newFileName)
        {
            // The using declaration disposes the transaction when the method ends, after the
            // finally block has run.
            using var transaction = await mTransactionManager.StartTransationAsync(Connecter.Model.TransationType.Concurrent).ConfigureAwait(false);
            
            // Declared outside the try block so the finally block can also refresh this item's
            // flag.
            BaseItem? decendentItem = null;
            try
            {
                if (item.FileName.Equals(newFileName))
                {
                    item.ChangeFileName(transaction, FileName.Create(newFileName));
                }
                else
                {
                    var filePath = item.DirectoryPath.GetFilePath(newFileName);
                    decendentItem = mItemsFactory.GetItemFor(filePath);
                }
                // Reached only if neither branch threw an exception.
                transaction.Commit();
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the caller sees the rename as
                // handled.
                Log.Error(ex, "Error while handling ItemRenamedInFSDomainEventHandler for {0}", item.FilePath);
            }
            finally
            {
                // Runs even after a failure, recomputing each flag from the file system. For
                // example, if a.jpg was renamed to b.jpg and the else branch ran, the item still
                // points at a.jpg and is flagged missing, while the item for b.jpg is flagged
                // present.
                item.IsFileMissingInFS = !mFileSystem.FileExists(item.FilePath);
                if (decendentItem != null)
                {
                    decendentItem.IsFileMissingInFS = !mFileSystem.FileExists(decendentItem.FilePath);
                }
            }
        }
    }
}
