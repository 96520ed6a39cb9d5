/*
 * Runs one preview-sync pass for a single web catalog while holding the preview-images sync lock,
 * resuming from a progress record loaded from storage. The record's action picks the per-item
 * operation: upload changed previews, reupload all previews, or delete stored previews. Reupload
 * and delete also register the reporter as a background process. Items with an ID above the last
 * recorded one are handled in ascending ID order, and progress is saved after each item, so a
 * later run skips items already done. When the loop finishes, the progress is reset and saved, and
 * the reporter's status and stop flag show how the run ended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class SyncItemsPreviewsAction
    {
        private readonly ILocker mLocker;
        private readonly IWebCatalogsApi mWebCatalogsApi;
        private readonly IPreviewsStorage mPreviewsStorage;
        private readonly IProgressStorage mProgressStorage;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly IBackgroundProcessesManager mBackgroundProcessesManager;
        private readonly PreviewMetadataGenerator mPreviewMetadataGenerator;
        private readonly BackgroundProcessReporter mReporter;
        private readonly Guid mWebCatalogGuid;
        private readonly CancellationToken mCancellation;
        /// <summary>
        /// Set by ExecuteAsync before the loop runs; every other helper reads it, so they must only
        /// be called from within ExecuteAsync.
        /// </summary>
        private PreviewsSyncProgress mProgress;
        /// <summary>
        /// Chosen once per run by GetSyncAction and applied to every item.
        /// </summary>
        private Func<IBaseItem, Task> mSyncAction;

        /// <summary>
        /// True only during a run whose progress action is ReuploadAllPreviews; cleared in
        /// ExecuteAsync's finally block.
        /// </summary>
        public bool IsReuploadingPreviews { get; private set; }

        public bool IsDeletingPreviews { get; private set; }

        public SyncItemsPreviewsAction(ILocker locker, IWebCatalogsApi webCatalogsApi, IPreviewsStorage previewsStorage, IProgressStorage progressStorage, IItemPreviewsManager itemPreviewsManager, ICataloguedItemsContainer cataloguedItemsContainer, IBackgroundProcessesManager backgroundProcessesManager, PreviewMetadataGenerator previewMetadataGenerator, BackgroundProcessReporter reporter, Guid webCatalogGuid, CancellationToken cancellation)
        {
            mLocker = locker;
            mWebCatalogsApi = webCatalogsApi;
            mProgressStorage = progressStorage;
            mPreviewsStorage = previewsStorage;
            mItemPreviewsManager = itemPreviewsManager;
            mCataloguedItemsContainer = cataloguedItemsContainer;
            mBackgroundProcessesManager = backgroundProcessesManager;
            mPreviewMetadataGenerator = previewMetadataGenerator;
            mCancellation = cancellation;
            mReporter = reporter;
            mWebCatalogGuid = webCatalogGuid;
        }

        public async Task ExecuteAsync()
        {
            // The lock is disposed when the using block ends, so it is released on success,
            // cancellation or error alike.
            using (await mLocker.AcquirePreviewImagesSyncLock(mCancellation).ConfigureAwait(false))
            {
                mReporter.CanStop = true;
                mReporter.Status = BackgroundProcessStatus.Running;
                try
                {
                    // GetSyncAction switches on the returned record's Action, not on this local,
                    // so if the returned record carries another action, that action decides the
                    // operation.
                    var action = ProgressPreviewsAction.SyncChangedPreviewsOnly;

                    mProgress = await mProgressStorage.GetOrCreateProgressAsync(action).ConfigureAwait(false);

                    // Must follow loading the progress, because GetSyncAction reads
                    // mProgress.Action.
                    mSyncAction = GetSyncAction();

                    await SyncItemsPreviewsAsync().ConfigureAwait(false);

                    mReporter.CanStop = false;
                    mReporter.Status = BackgroundProcessStatus.Finished;
                }
                catch (OperationCanceledException)
                {
                    mReporter.CanStop = false;
                    mReporter.Status = BackgroundProcessStatus.Stopped;
                    // The status is set first, then the cancellation propagates to the caller.
                    throw;
                }
                catch (Exception)
                {
                    mReporter.CanStop = false;
                    mReporter.Status = BackgroundProcessStatus.Errored;
                    throw;
                }
                finally
                {
                    // Runs on every exit path, so neither flag stays set after a run.
                    IsDeletingPreviews = false;
                    IsReuploadingPreviews = false;
                }
            }
        }

        private IReadOnlyList<IBaseItem> GetItemsToProcess()
        {
            // Materialised once into an array, so the list and its count stay fixed for the whole
            // run. Example: LastAssetID 5 and item IDs 3, 7, 6 give the list 6, 7.
            return mCataloguedItemsContainer.EnumerateItems().Where(i => i.ID > mProgress.LastAssetID).OrderBy(i => i.ID).ToArray();
        }

        private Func<IBaseItem, Task> GetSyncAction()
        {
            Func<IBaseItem, Task> result = null;

            switch (mProgress.Action)
            {
                case ProgressPreviewsAction.SyncChangedPreviewsOnly:
                    result = UploadChangedPreviewsForItemAsync;
                    break;
                case ProgressPreviewsAction.ReuploadAllPreviews:
                    IsReuploadingPreviews = true;
                    // Only the reupload and delete actions register the reporter with the
                    // background process manager.
                    mBackgroundProcessesManager.RegisterProcess(mReporter);
                    result = UploadAllPreviewsForItemAsync;
                    break;
                case ProgressPreviewsAction.DeleteStoredPreviews:
                    IsDeletingPreviews = true;
                    mBackgroundProcessesManager.RegisterProcess(mReporter);
                    result = DeletePreviewsAsync;
                    break;
                // Any unlisted action falls back to uploading changed previews, without setting a
                // flag or registering.
                default:
                    result = UploadChangedPreviewsForItemAsync;
                    break;
            }

            return result;
        }

        private async Task SyncItemsPreviewsAsync()
        {
            var items = GetItemsToProcess();

            // Items that are not catalogued are skipped, but they are still included in the count
            // shown in the progress message.
            foreach (var item in items.Where(i => i.IsCatalogued))
            {
                // Checked before each item, so cancellation stops the loop between items.
                mCancellation.ThrowIfCancellationRequested();

                try
                {
                    await SyncItemPreviewsAsync(item).ConfigureAwait(false);

                    UpdateProgressMessage(items);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception)
                {
                }
            }

            // Reached only when the loop completes without cancellation.
            await ResetProgressAsync().ConfigureAwait(false);
        }

        private async Task SyncItemPreviewsAsync(IBaseItem item)
        {
            // Progress is advanced only after the action succeeds, so if the action throws, the
            // record is left unchanged.
            await mSyncAction(item).ConfigureAwait(false);

            mProgress.LastAssetID = item.ID;
            mProgress.ProcessedAssetsCount += 1;

            await mProgressStorage.SavePreviewsSyncProgressAsync(mProgress).ConfigureAwait(false);
        }

        private async Task UploadAllPreviewsForItemAsync(IBaseItem item)
        {
            var action = new UpdateAllItemPreviewsAction(mWebCatalogsApi, mPreviewsStorage, mItemPreviewsManager, mPreviewMetadataGenerator, new UpdateAllItemPreviewsActionParams(item, mWebCatalogGuid, mCancellation));
            await action.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task UploadChangedPreviewsForItemAsync(IBaseItem item)
        {
            var actionParams = new UploadChangedPreviewsActionParams(mWebCatalogGuid, item, mCancellation);
            var action = new UploadChangedPreviewsAction(mPreviewsStorage, mItemPreviewsManager, mPreviewMetadataGenerator, actionParams);

            await action.ExecuteAsync().ConfigureAwait(false);
        }

        private async Task DeletePreviewsAsync(IBaseItem item)
        {
            // Removes the previews stored for this item's Guid under the current web catalog.
            await mPreviewsStorage.DeleteAllAssetPreviewsAsync(mWebCatalogGuid, item.Guid).ConfigureAwait(false);
        }

        private async Task ResetProgressAsync()
        {
            mProgress.Reset();

            await mProgressStorage.SavePreviewsSyncProgressAsync(mProgress).ConfigureAwait(false);
        }

        private void UpdateProgressMessage(IReadOnlyList<IBaseItem> itemsToProcess)
        {
            // Example: with 12 processed and 40 items fetched, the message reads "12 assets
            // processed from 40".
            mReporter.Message = $"{mProgress.ProcessedAssetsCount} assets processed from {itemsToProcess.Count}";
        }
    }
}
