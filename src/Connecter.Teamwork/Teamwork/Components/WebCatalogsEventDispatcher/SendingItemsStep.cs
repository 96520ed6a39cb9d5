/*
 * Sends a catalogued event to the web catalog API for each catalogued item whose ID is above the
 * last ID stored in the sync progress, uploading the item's previews first. ProceedCore starts
 * this work as a task that runs inside the base class's LoopAsync, and StopCore cancels that task
 * and waits for it. The progress is saved to mProgressStorage after each state change, so each
 * loop pass picks up after the last item that finished. A failed preview upload records an error
 * and returns ContinueLoop without sending the event. When every pending item has been sent, the
 * stored last ID is removed and the step moves on to the next one.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    internal class SendingItemsStep : StepBase
    {
        private readonly IItemTypeSystem mTypeSystem;
        private readonly IWebCatalogsApi mWebCatalogsApi;
        private readonly IPreviewsStorage mPreviewsStorage;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly ICataloguedItemsContainer mCataloguedItemsContainer;
        private readonly ItemPreviewsUploader mItemPreviewsUploader;
        /// <summary>
        /// Set by ProceedCore and waited on by StopCore, which then resets it to null.
        /// </summary>
        private Task mTask;
        public override StepType Type => StepType.SendItems;

        public SendingItemsStep(WebCatalogsEventDispatcher webCatalogsEventDispatcher) : base(webCatalogsEventDispatcher)
        {
            mTypeSystem = webCatalogsEventDispatcher.TypeSystem;
            mItemPreviewsManager = webCatalogsEventDispatcher.ItemPreviewsManager;
            mPreviewsStorage = webCatalogsEventDispatcher.PreviewsStorage;
            mWebCatalogsApi = webCatalogsEventDispatcher.WebCatalogsApi;
            mCataloguedItemsContainer = webCatalogsEventDispatcher.CataloguedItemsContainer;
            mItemPreviewsUploader = new ItemPreviewsUploader(mPreviewsStorage, mItemPreviewsManager, webCatalogsEventDispatcher.PreviewMetadataGenerator,
                webCatalogsEventDispatcher.WebCatalogGuid);
        }

        protected override void ProceedCore()
        {
            // The task is not awaited here; it is kept so that StopCore can block until it ends.
            mTask = SendAssetsCatalogedEventsAsync();
        }

        protected override void StopCore()
        {
            // Cancel comes before Wait so that the running loop can end. Any exception the task
            // ended with is swallowed, so stopping never throws from here.
            Cancel();
            if (mTask != null)
            {
                try
                {
                    mTask.Wait();
                }
                catch (Exception)
                {
                }

                mTask = null;
            }
        }

        private async Task SendAssetsCatalogedEventsAsync()
        {
            // The snapshot is taken once per run, and every loop pass filters this same array, so
            // items added later are not seen until the step runs again.
            var allAssets = mCataloguedItemsContainer.EnumerateItems().ToImmutableArray();
            await LoopAsync(async (progress, cancellation) =>
            {
                var lastAssetID = progress.Data.GetLastAssetID();
                // This is a deferred query: Count in SyncAssetsStartedAsync enumerates it, and the
                // foreach enumerates it again. For example, IDs 3, 7 and 9 with a last ID of 7
                // leave only item 9.
                var assetsToSync = from a in allAssets where a.ID > lastAssetID orderby a.ID select a;
                SyncAssetsData syncAssetsData = new SyncAssetsData();
                await SyncAssetsStartedAsync(allAssets, assetsToSync, progress, syncAssetsData).ConfigureAwait(false);
                foreach (var asset in assetsToSync)
                {
                    cancellation.ThrowIfCancellationRequested();
                    // This is checked before each item; a false result ends the step with
                    // StopProcessing.
                    var continueExecution = await this.ShouldContinueExecutionAsync(cancellation).ConfigureAwait(false);
                    if (!continueExecution)
                        return StepAction.StopProcessing;

                    await SyncAssetStartedAsync(asset, progress, syncAssetsData).ConfigureAwait(false);
                    var assetType = mTypeSystem.GetItemType(asset);
                    await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);

                    var previewsUploadResult = await mItemPreviewsUploader.UploadPreviewsAsync(asset, UnavailableImagesStrategy.ReplaceImage, cancellation).ConfigureAwait(false);
                    // On failure the item's ID is not stored as the last ID. If the loop calls the
                    // lambda again, it starts from this same item.
                    if (previewsUploadResult.HasFailedUploads) 
                    {
                        await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
                        await OnItemPreviewUploadErrorAsync(progress, previewsUploadResult).ConfigureAwait(false);
                        return StepAction.ContinueLoop;
                    }
                    
                    await SendAssetCataloguedEventAsync(asset, assetType, previewsUploadResult).ConfigureAwait(false);
                    await SyncAssetFinishedAsync(asset, progress, syncAssetsData).ConfigureAwait(false);
                }

                // Reached only after every pending item was sent; with the last ID removed, a
                // later run starts from the lowest ID again.
                await SyncAssetsFinished(progress).ConfigureAwait(false);
                return StepAction.SwithToNextStep;
            }).ConfigureAwait(false);
        }

        private async Task SyncAssetsStartedAsync(ImmutableArray<IBaseItem> allAssets, IOrderedEnumerable<IBaseItem> assetsToSync, WebCatalogSyncProgress progress, SyncAssetsData syncAssetsData)
        {
            syncAssetsData.AllAssetsCount = allAssets.Length;
            // The already-synced count is the total minus the pending items, for example 10 items
            // with 3 pending gives 7; the status message uses it.
            syncAssetsData.SynchronizedAssetsCount = allAssets.Length - assetsToSync.Count();
            progress.IsSyncingChanges = true;
            // An OperationInfo is created only when the progress has none, so an existing one is
            // kept.
            progress.OperationInfo ??= new OperationInfo("Now syncing updated metadata");
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        private async Task SyncAssetsFinished(WebCatalogSyncProgress progress)
        {
            progress.Data.RemoveLastAssetID();
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        private async Task SyncAssetStartedAsync(IBaseItem asset, WebCatalogSyncProgress progress, SyncAssetsData syncAssetsData)
        {
            syncAssetsData.CurrentAsset = asset;
            syncAssetsData.CurrentAction = SyncAssetsAction.UploadingPreviews;
            // This count rises each time an item starts and is reset only in
            // SyncAssetFinishedAsync, so repeated failures of the same item keep adding to it.
            progress.AttempsCount += 1;
            progress.OperationInfo.StartTime = DateTime.Now;
            progress.OperationInfo.CurrentAction = "uploading data to Web Catalog storage";
            progress.OperationInfo.StatusMessage = syncAssetsData.GetStatusMessage();

            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        private async Task SyncAssetFinishedAsync(IBaseItem asset, WebCatalogSyncProgress progress, SyncAssetsData syncAssetsData)
        {
            syncAssetsData.CurrentAsset = null;
            syncAssetsData.SynchronizedAssetsCount++;
            syncAssetsData.CurrentAction = SyncAssetsAction.None;
            // The duration is read before StartTime is set to null below.
            var operationDuration = progress.OperationInfo.GetOperationDuration();
            progress.ClearError();
            progress.ClearAttempsCount();
            progress.OperationInfo.StartTime = null;
            progress.OperationInfo.CurrentAction = null;
            progress.SyncedAssetsCount = syncAssetsData.SynchronizedAssetsCount;
            progress.AddToHistory(SyncHistoryEntry.ForAsset(asset.FileName.Value, operationDuration, SyncerInfo));
            // Storing this ID marks the item as done; the next pass's filter skips it and every
            // lower ID.
            progress.Data.SetLastAssetID(asset.ID);
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }

        private async Task SendAssetCataloguedEventAsync(IBaseItem asset, ItemType assetType, ItemPreviewsUploadResult previewsUploadResult)
        {
            // The preview data from the upload result is carried in the event that is sent for
            // this web catalog's GUID.
            var previewsData = ItemPreviewsDataFactory.FromUploadResult(previewsUploadResult);
            var itemCataloguedEvent = AssetCataloguedIntegrationEventFactory.ForAsset(
                this.WebCatalogGuid, asset, assetType, previewsData);
            await mWebCatalogsApi.SendEventAsync(this.WebCatalogGuid, itemCataloguedEvent).ConfigureAwait(false);
        }

        private async Task OnItemPreviewUploadErrorAsync(WebCatalogSyncProgress progress, ItemPreviewsUploadResult uploadResult)
        {
            var assetGuid = uploadResult.AssetGuid;
            var progressError = progress.Error;
            // If the stored error is for the same item, compared by GUID string, this
            // application's occurrence is removed and added again, and only new error entries are
            // merged. Otherwise a fresh error replaces whatever was stored.
            if (progressError != null && progressError.EntityInfo != null && progressError.EntityInfo.Guid == assetGuid.ToString())
            {
                progressError.RemoveOccurenceForAppGUID(mTeamworkModuleState.ApplicationGUID);
                progressError.AddOccurence(mTeamworkModuleState.ApplicationGUID);
                progressError.AddOnlyNewErrors(ErrorInfoFactory.GetErrorsFromUploadResult(uploadResult));
            }
            else
            {
                progressError = ProgressErrorFactory.WhenUploadingAssetPreview(assetGuid, ErrorInfoFactory.GetErrorsFromUploadResult(uploadResult), mTeamworkModuleState.ApplicationGUID);
            }
            
            progress.Error = progressError;
            await mProgressStorage.SaveSyncProgressAsync(progress).ConfigureAwait(false);
        }
    }
}
