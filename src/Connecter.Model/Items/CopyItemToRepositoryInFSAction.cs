/*
 * Copies an item's file into a repository directory and, when the options ask for it, also copies
 * its catalogued data: the workspace record, tags, description, previews and attributes.
 * ExecuteCoreAsync first chooses the destination path. It then copies the catalogued data, if
 * requested, and only after that copies the file and publishes ItemCopiedInFS. mNewFilePathItem is
 * state shared between the steps: CopyCataloguedDataAsync sets it, and if it is still null it is
 * fetched from the factory once the file exists. On failure, the source item's missing-file flag
 * is rechecked and the exception is rethrown.
 */
using Connecter.IO;

namespace Connecter.Model.Items
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using BusinessObjects;
    using DataAccess;
    using sybelio.IO;

    internal class CopyItemToRepositoryInFSAction : ItemsActionBase<ItemResult>
    {
        public override string Permissions
        {
            get { return ItemPermissions.DeleteItemInFS; }
        }

        private readonly IFileSystem mFileSystem;
        private readonly IItemsFactory mItemsFactory;
        private readonly IWorkspaceServiceProvider mWorkspaceServiceProvider;
        private readonly BaseItem mItem;
        private readonly DirectoryPath mRepositoryPath;
        private readonly CopyItemToRepositoryOptions mOptions;
        /// <summary>
        /// Stays null unless catalogued data was actually copied for the destination path.
        /// </summary>
        private BaseItem mNewFilePathItem;

        public CopyItemToRepositoryInFSAction(IFileSystem fileSystem, IItemsFactory itemsFactory, ITransactionManager transactionManager, IPermissionsManager permissionsManager,
                                              IWorkspaceServiceProvider workspaceServiceProvider, CopyItemToRepositoryInFSActionParams prms)
            : base(transactionManager, permissionsManager, prms.Item)
        {
            mItem = prms.Item;
            mFileSystem = fileSystem;
            mItemsFactory = itemsFactory;
            mWorkspaceServiceProvider = workspaceServiceProvider;
            mOptions = prms.Options;
            mRepositoryPath = prms.RepositoryPath;
        }

        protected override async Task<ItemResult> ExecuteCoreAsync(ITransaction tx)
        {
            var filePath = mItem.FilePath;
            var newFilePath = GetDestinationFilePath();

            try
            {
                // Catalogued data is copied before the file, so an "Item already exists" failure
                // stops the action before any file is written.
                if (mOptions.CopyCataloguedData)
                    await CopyCataloguedDataAsync(tx, newFilePath).ConfigureAwait(false);

                CopyFileInFileSystem(filePath, newFilePath);
                // CopyCataloguedDataAsync set this flag before the file was copied, so it is
                // checked again now that the copy has run.
                if (mNewFilePathItem != null)
                    mNewFilePathItem.IsFileMissingInFS = !mFileSystem.FileExists(mNewFilePathItem.FilePath);
                MessageBus.PublishEventAsync(new ItemCopiedInFS(filePath, newFilePath));
            }
            catch (Exception)
            {
                // Any failure may leave the source in an unknown state, so its existence on disk
                // is read again before rethrowing.
                mItem.IsFileMissingInFS = !mFileSystem.FileExists(mItem.FilePath);
                throw;
            }

            // This is reached when catalogued data was not requested or the source had no
            // workspace record.
            if (mNewFilePathItem == null)
                mNewFilePathItem = mItemsFactory.GetItemFor(newFilePath);

            return new ItemResult(mNewFilePathItem);
        }

        /// <summary>
        /// The destination is the repository directory plus the source file name. It is renamed in
        /// two cases: when it equals the source path, " - Copy" is appended and the file system
        /// then picks an available path from that; when a file already exists there and the
        /// strategy is CopyButKeepBothFiles, only the available-path step runs. In every other case
        /// the path is returned even if a file exists there, and CopyFileInFileSystem decides
        /// whether to overwrite it.
        /// </summary>
        private FilePath GetDestinationFilePath()
        {
            var currentFilePath = mItem.FilePath;
            var newFilePath = mRepositoryPath.GetFilePath(mItem.FileName);

            var destFileExists = mFileSystem.FileExists(newFilePath.FullPath);
            var shouldRename = (currentFilePath == newFilePath) || (destFileExists && mOptions.FileExistsStrategy == FileExistsStrategy.CopyButKeepBothFiles);
            if (shouldRename)
            {
                if (currentFilePath == newFilePath)
                    newFilePath = newFilePath.AppendToFileName(" - Copy");
                newFilePath = mFileSystem.GetNextAvailableFilePath(newFilePath);
            }

            return newFilePath;
        }

        /// <summary>
        /// Returns early, leaving mNewFilePathItem null, when the source has no workspace record.
        /// Otherwise it uncatalogues the destination item before cataloguing it with the copied
        /// entity's ID, Guid, description and rating. Custom previews are added only if that item
        /// already loaded them. The item's attributes are cleared before the source's are
        /// transferred, and every tag on the source also tags the destination.
        /// </summary>
        private async Task CopyCataloguedDataAsync(ITransaction tx, FilePath newFilePath)
        {
            var result = await CopyItemInWorkspaceAsync(mItem.FilePath, newFilePath).ConfigureAwait(false);
            if (result == CopyCataloguedDataResult.ItemNotAvailable)
                return;

            mNewFilePathItem = mItemsFactory.GetItemFor(newFilePath);
            mNewFilePathItem.Uncatalogue(tx);
            mNewFilePathItem.Catalogue(tx, result.ItemEntity.ID, result.ItemEntity.Guid.ToGuid(), result.ItemEntity.Description, result.ItemEntity.Rating);
            if (mNewFilePathItem.PreviewsState.HasFlag(ItemPreviewsState.CustomPreviewsLoaded))
                mNewFilePathItem.AddNewCustomPreviews(tx, result.PreviewEntities.ToPreviews());
            mNewFilePathItem.ClearAttributes(tx);
            mNewFilePathItem.TransferAttributesFrom(tx, mItem);

            foreach (Tag dstTag in mItem.GetTags())
                dstTag.TagItem(tx, mNewFilePathItem);

            mNewFilePathItem.IsFileMissingInFS = !mFileSystem.FileExists(mNewFilePathItem.FilePath);
        }

        private Task<CopyCataloguedDataResult> CopyItemInWorkspaceAsync(FilePath srcFilePath, FilePath destFilePath)
        {
            // This runs in a workspace command that saves its changes. A destination record that
            // already exists throws unless the strategy is OverwriteIfExists, in which case that
            // record is reused and its tags and previews are stripped first. Otherwise the source
            // entity is cloned to the destination path and added.
            return mWorkspaceServiceProvider.StartWorkspaceCommandAsync(WorkspaceCommandOptions.SaveChanges, cmdCtx =>
            {
                var itemsDataProvider = cmdCtx.GetDataProvider<IItemsDataProvider>();
                if (!itemsDataProvider.ExistsWithPath(srcFilePath, true))
                    return CopyCataloguedDataResult.ItemNotAvailable;

                if (mOptions.FileExistsStrategy != FileExistsStrategy.OverwriteIfExists && itemsDataProvider.ExistsWithPath(destFilePath, true))
                    throw new InvalidOperationException("Item already exists");

                var previewsDataProvider = cmdCtx.GetDataProvider<IItemPreviewsDataProvider>();

                var srcItemEntity = itemsDataProvider.FindByPath(srcFilePath, ItemLoadOptions.None);
                var dstItemEntity = itemsDataProvider.FindByPath(destFilePath, ItemLoadOptions.None);
                if (dstItemEntity == null)
                {
                    dstItemEntity = srcItemEntity.Clone(destFilePath);
                    itemsDataProvider.Add(dstItemEntity);
                }
                else
                {
                    dstItemEntity.UntagFromAllTags();
                    // Each existing preview is deleted through the provider while iterating a
                    // snapshot, and the collection is cleared afterwards.
                    foreach (PreviewEntity presetPreview in dstItemEntity.Previews.ToArray())
                        previewsDataProvider.Delete(presetPreview);
                    dstItemEntity.Previews.Clear();
                }

                dstItemEntity.TransferTagsFrom(srcItemEntity);
                dstItemEntity.ChangeDescription(srcItemEntity.Description);
                var previewEntities = previewsDataProvider.ClonePreviews(srcItemEntity, dstItemEntity);

                var itemAttributesDataProvider = cmdCtx.GetDataProvider<IItemAttributesDataProvider>();
                // Attributes stored at the destination are replaced by clones of the source's
                // attributes, so none of the old ones remain.
                itemAttributesDataProvider.DeleteAttributesForPath(destFilePath);
                var itemAttributes = itemAttributesDataProvider.FindAttributes(srcFilePath);
                foreach (ItemAttribute itemAttribute in itemAttributes)
                    itemAttributesDataProvider.Add(itemAttribute.Clone(destFilePath));

                return new CopyCataloguedDataResult(dstItemEntity, previewEntities);
            });
        }

        private void CopyFileInFileSystem(FilePath filePath, FilePath newFilePath)
        {
            // Only OverwriteIfExists allows overwriting; any other strategy passes false to
            // CopyFile.
            var overwriteDestinationFile = mOptions.FileExistsStrategy == FileExistsStrategy.OverwriteIfExists;
            mFileSystem.CopyFile(filePath.FullPath, newFilePath.FullPath, overwriteDestinationFile);
        }

        private class CopyCataloguedDataResult
        {
            /// <summary>
            /// Shared sentinel that ExecuteCoreAsync's data step compares by reference.
            /// </summary>
            public static readonly CopyCataloguedDataResult ItemNotAvailable = new CopyCataloguedDataResult(null, null);

            public ItemEntity ItemEntity { get; private set; }
            public IEnumerable<PreviewEntity> PreviewEntities { get; private set; }

            public CopyCataloguedDataResult(ItemEntity itemEntity, IEnumerable<PreviewEntity> previewEntities)
            {
                ItemEntity = itemEntity;
                PreviewEntities = previewEntities;
            }
        }
    }
}
