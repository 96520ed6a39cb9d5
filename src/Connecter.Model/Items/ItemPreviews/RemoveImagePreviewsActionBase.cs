/*
 * Base for undoable actions that remove custom image previews from items and can add them back. A
 * subclass's RedoAsync is expected to call RemovePreviewsFromItemAsync_NoThrow, which deletes the
 * previews through the previews manager and builds RemovedImagePreviewData pairs. Each pair holds
 * the original path and, when the files themselves were deleted, the path of a copy kept in the
 * temp directory. UndoAsync reads mUndoParams, which this class never assigns, so a subclass must
 * set it before undo runs. Undo restores missing files from those copies and re-adds the previews,
 * logging errors instead of throwing.
 */
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Model.Items.ItemPreviews
{
    internal abstract class RemoveImagePreviewsActionBase : IUndoAction
    {
        protected readonly IFileSystem mFileSystem;
        protected readonly IItemsManager mItemsManager;
        protected readonly IItemPreviewsManager mPreviewsManager;
        protected readonly AddPreviewsSettingManager mSettings;
        /// <summary>
        /// Undo input, one entry per item; enumerated once per UndoAsync call, so a lazy sequence
        /// would be re-evaluated each time.
        /// </summary>
        protected IEnumerable<UndoRemoveImagePreviewsActionItem> mUndoParams;
        /// <summary>
        /// Holds copies of deleted preview files under generated names; created on demand before
        /// the first copy.
        /// </summary>
        protected readonly DirectoryPath mTempDirectoryToStoreDeletedPreviewFiles;

        public UndoActionInfo ActionInfo { get; private set; }

        public RemoveImagePreviewsActionBase(IFileSystem fileSystem, IItemsManager itemsManager, IItemPreviewsManager itemPreviewsManager, AddPreviewsSettingManager settings, DirectoryPath tempDirectorytoStoreDeletedPreviewFiles)
        {
            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mPreviewsManager = itemPreviewsManager;
            mSettings = settings;
            mTempDirectoryToStoreDeletedPreviewFiles = tempDirectorytoStoreDeletedPreviewFiles;

            this.ActionInfo = new UndoActionInfo("Remove previews");
        }

        /// <summary>
        /// Restore missing preview image files and add the removed previews back to their items.
        /// </summary>
        /// <returns></returns>
        async Task IUndoAction.UndoAsync()
        {
            // Read once so every preview re-added in this undo uses the same hide setting.
            var hidePreviews = mSettings.AutoHidePreviews;
            var tasks = new List<Task<AddImagePreviewsAppServiceResult>>();
            foreach (var undoParam in mUndoParams)
            {
                try
                {
                    var item = await mItemsManager.GetItemByIDAsync(undoParam.ItemID).ConfigureAwait(false);
                    if (item != null)
                    {
                        // Deferred selection; it is enumerated inside the add task that starts
                        // after this item's files have been restored on the next line.
                        var imagesToAdd = undoParam.PreviewsData.Select(d => d.PreviewFilePath);
                        await RestoreMissingImageFilesFromFSAsync(undoParam.PreviewsData).ConfigureAwait(false);
                        // Not awaited here, so adds for earlier items can run while later items
                        // are looked up and restored; the wrapper turns failures into results, so
                        // WhenAll does not fault on them.
                        var task = AddPreviewsToItemAsync_NoThrow(item, imagesToAdd, hidePreviews);
                        tasks.Add(task);
                    }
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while getting item with id {0} for undo remove item previews", undoParam.ItemID);
                }
            }
            // The per-item add results are discarded; failures are only visible in the log.
            await Task.WhenAll(tasks).ConfigureAwait(false);

        }

        Task IUndoAction.RedoAsync()
        {
            return this.RedoAsync();
        }

        protected abstract Task RedoAsync();

        /// <summary>
        /// Runs on the thread pool and never throws. If the manager's delete throws, it returns
        /// Failed and leaves the files untouched. File saving or recording happens only after a
        /// successful delete.
        /// </summary>
        protected Task<RemoveImagePreviewsFromItemResult> RemovePreviewsFromItemAsync_NoThrow(IBaseItem item, IEnumerable<IImagePreview> previews, RemovePreviewsFromItemOptions options)
        {
            return Task.Run(async () =>
            {
                try
                {
                    await mPreviewsManager.DeleteCustomImagePreviewsAsync(item, previews).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while removing previews from item {0}", item);
                    return RemoveImagePreviewsFromItemResult.Failed(ex);
                }

                // Only custom previews get restore data, so other preview types in the list are
                // removed but have no entry for undo to re-add.
                var customImagePreviews = previews.OfType<ICustomImagePreview>();

                var deletedPreviewsDatas = new List<RemovedImagePreviewData>();

                if (options.HasFlag(RemovePreviewsFromItemOptions.DeletePreviewFiles))
                {
                    // Save deleted images to temp folder to allow undo action without original preview images
                    await SaveImageFilesForRestoreAsync(customImagePreviews, deletedPreviewsDatas).ConfigureAwait(false);
                }
                else
                {
                    // Files are kept in place, so no copy is made and the saved path is null; undo
                    // then re-adds from the original path as is.
                    deletedPreviewsDatas.AddRange(customImagePreviews.Select(p => new RemovedImagePreviewData(p.FilePath, null)));
                }

                // Create undo param
                return RemoveImagePreviewsFromItemResult.Successful(item, previews, deletedPreviewsDatas);
            });
        }

        private async Task SaveImageFilesForRestoreAsync(IEnumerable<ICustomImagePreview> customImagePreviews, List<RemovedImagePreviewData> previewsData)
        {
            mFileSystem.CreateDirectoryIfNotExists(mTempDirectoryToStoreDeletedPreviewFiles);
            foreach (var cip in customImagePreviews)
            {
                FilePath savedPreviewFilePath = null;
                try
                {
                    if (mFileSystem.FileExists(cip.FilePath))
                    {
                        var previewFileBytes = await mFileSystem.ReadFileBytesAsync(cip.FilePath).ConfigureAwait(false);
                        // The copy is written before the original is deleted, so if writing
                        // throws, the original file is still on disk. A new GUID name keeps files
                        // that share a name in different folders from colliding.
                        if (previewFileBytes != null)
                        {
                            savedPreviewFilePath = mTempDirectoryToStoreDeletedPreviewFiles.GetFilePath(Connecter.GuidGenerator.NewStringGuid(true));
                            mFileSystem.CreateFile(savedPreviewFilePath.FullPath, previewFileBytes);
                            await mFileSystem.DeleteFileAsync(cip.FilePath, true).ConfigureAwait(false);
                        }
                    }
                    // A file that did not exist still gets an entry, with a null saved path, so
                    // its preview can be re-added from the original path.
                    previewsData.Add(new RemovedImagePreviewData(cip.FilePath, savedPreviewFilePath));
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while deleting preview file {0}", cip.FilePath);
                    // Any failure records a null saved path, so undo will not try to restore this
                    // file from a copy.
                    previewsData.Add(new RemovedImagePreviewData(cip.FilePath, null));
                }
            }
        }

        private Task<AddImagePreviewsAppServiceResult> AddPreviewsToItemAsync_NoThrow(IBaseItem item, IEnumerable<FilePath> images, bool hidePreviews)
        {
            return Task.Run(async () =>
            {
                AddImagePreviewsResult result = null;
                try
                {
                    // Re-added previews go to the end of the item's custom previews, so their
                    // original order among other previews is not kept.
                    result = await mPreviewsManager.AddCustomImagePreviewsAsync(item, images, ImageStorageMode.StoreFullSizePreview, hidePreviews, CustomPreviewInsertPosition.Last).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    sybelio.Diagnostics.Log.Error(ex, "Error while adding previews to item");
                    return AddImagePreviewsAppServiceResult.Failed(ex);
                }

                return AddImagePreviewsAppServiceResult.Successful(result);
            });
        }

        private async Task RestoreMissingImageFilesFromFSAsync(IEnumerable<RemovedImagePreviewData> previewsData)
        {
            foreach (var previewData in previewsData)
            {
                // Entries without a saved copy are skipped; their previews rely on the original
                // file still existing.
                if (!previewData.SavedPreviewFileToRestoreIfMissingFilePath.IsNullOrEmpty())
                {
                    try
                    {
                        // An existing file at the original path is left untouched; only a missing
                        // one is rewritten from the copy.
                        if (!mFileSystem.FileExists(previewData.PreviewFilePath))
                        {
                            if (mFileSystem.FileExists(previewData.SavedPreviewFileToRestoreIfMissingFilePath))
                            {
                                // The original folder may have been removed since the delete, so
                                // it is recreated before writing.
                                mFileSystem.CreateDirectoryIfNotExists(previewData.PreviewFilePath.DirectoryPath);
                                var previewFileBytes = await mFileSystem.ReadFileBytesAsync(previewData.SavedPreviewFileToRestoreIfMissingFilePath).ConfigureAwait(false);
                                mFileSystem.CreateFile(previewData.PreviewFilePath.FullPath, previewFileBytes);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged per file and the loop continues; the later add for this path may
                        // then fail and be logged separately.
                        sybelio.Diagnostics.Log.Error(ex, "Error while saving preview file to file system {0}", previewData.PreviewFilePath);
                    }
                }
            }
        }
    }
}
