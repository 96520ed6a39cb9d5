/*
 * Handles a workspace event about added items by uploading each item's native preview to the Web
 * Catalog and sending a catalogued event for it, recording progress so that a resumed run can skip
 * finished work. The constructor takes the item guids from the event. ExecuteAsync looks each guid
 * up and splits the items into those already in the processed list kept in progress data and those
 * still to sync. Items already in the list only get their event sent if it has not been sent yet.
 * The remaining items go through start, preview upload, record, send and finish, with progress
 * saved to storage along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	internal class HandleItemsAddedAction
	{
		public HandleItemsAddedAction(
			IItemsManager itemsManager,
			IWebCatalogsApi webCatalogsApi,
			IItemTypeSystem itemTypeSystem,
			IProgressStorage progressStorage,
			ITeamworkModuleState teamworkModuleState,
			ExecutionChecker executionChecker,
			ItemPreviewsUploader itemPreviewsUploader,
			ProcessTransactionContext ctx)
		{
			mTypeSystem = itemTypeSystem;
			mItemsManager = itemsManager;
			mWebCatalogsApi = webCatalogsApi;
			mProgressStorage = progressStorage;
			mTeamworkModuleState = teamworkModuleState;
			mExecutionChecker = executionChecker;
			mItemPreviewsUploader = itemPreviewsUploader;

			// The event is read with an `as` cast, so the context must carry an
			// ItemsAddedWorkspaceEvent; otherwise `evt` is null and reading its Items throws.
			var evt = ctx.Event as ItemsAddedWorkspaceEvent;

			mCtx = ctx;
			mProgress = ctx.Progress;
			mCancellation = ctx.Cancellation;

			mAssetGuids = evt.Items.Select(i => i.Guid.ToGuid()).ToArray();
		}

		public async Task<ActionResult> ExecuteAsync()
		{
			var syncAssetsData = new SyncAssetsData
			{
				AllAssetsCount = mAssetGuids.Length
			};

			var assetsToSync = new List<IBaseItem>();
			var syncedAssets = new List<SyncedAssetData>();

			// The processed list is loaded from progress data before the split because the split
			// matches against it. Later steps append to this same list and write it back.
			mProcessedAssetDataList = mProgress.Data.GetProcessedAssetDataList();

			await GetAlreadySyncedAssetsAndAssetsToSyncAsync(mAssetGuids, assetsToSync, syncedAssets).ConfigureAwait(false);

			if (syncedAssets.Count > 0)
			{
				await ProcessAlreadySyncedAssetsAsync(syncAssetsData, syncedAssets).ConfigureAwait(false);
			}

			// Set when the execution checker says to stop. It is checked before the failure flag,
			// so Stop wins in the result; both flags break the loop, so at most one is set.
			var anyAssetsNotFoundInWorkspace = false;
			var anyAssetsFailedToSync = false;

			foreach (var asset in assetsToSync)
			{
				mCancellation.ThrowIfCancellationRequested();

				var shouldContinue = await mExecutionChecker.ShouldContinueExecutionAsync(mCancellation).ConfigureAwait(false);
				if (shouldContinue == false)
				{
					anyAssetsNotFoundInWorkspace = true;
					break;
				}

				var assetType = mTypeSystem.GetItemType(asset);
				var actionResult = await SyncAssetAsync(asset, assetType, syncAssetsData).ConfigureAwait(false);
				// The first failed preview upload ends the loop. Assets after it stay unprocessed
				// and the result is Failed; assets synced before it keep their saved
				// entries.
				if (actionResult == ActionResult.Failed)
				{
					anyAssetsFailedToSync = true;
					break;
				}
			}

			if (anyAssetsNotFoundInWorkspace)
			{
				return ActionResult.Stop;
			}

			return anyAssetsFailedToSync ? ActionResult.Failed : ActionResult.Success;
		}

		/// <summary>
		/// Guids whose item is not found are dropped from both lists but still count in
		/// AllAssetsCount. Example: 3 guids, one missing and one already processed gives 1 synced
		/// item, 1 item to sync and a total of 3.
		/// </summary>
		private async Task GetAlreadySyncedAssetsAndAssetsToSyncAsync(Guid[] assetGuids, List<IBaseItem> assetsToSync, List<SyncedAssetData> syncedAssets)
		{
			foreach (var guid in assetGuids)
			{
				mCancellation.ThrowIfCancellationRequested();

				var asset = await mItemsManager.GetItemByGuidAsync(guid).ConfigureAwait(false);
				if (asset == null)
				{
					continue;
				}

				// If the list holds more than one entry for a guid, only the first match is used.
				var processedAssetData = mProcessedAssetDataList.FirstOrDefault(d => d.AssetGuid.ToGuid() == guid);
				if (processedAssetData != null)
				{
					syncedAssets.Add(new SyncedAssetData(asset, processedAssetData));
				}
				else
				{
					assetsToSync.Add(asset);
				}
			}
		}

		/// <summary>
		/// All items passed in count as synchronized, including those whose event was already sent.
		/// Progress is saved once, after the loop, so HasSentMessage flags set here are only
		/// persisted by that final save.
		/// </summary>
		private async Task ProcessAlreadySyncedAssetsAsync(SyncAssetsData syncAssetsData, List<SyncedAssetData> syncedAssets)
		{
			foreach (var assetData in syncedAssets)
			{
				mCancellation.ThrowIfCancellationRequested();

				var asset = assetData.Asset;
				var assetType = mTypeSystem.GetItemType(asset);
				await SendEventForAlreadySyncedAssetAsync(asset, assetType, assetData.AssetData).ConfigureAwait(false);
			}

			syncAssetsData.SynchronizedAssetsCount += syncedAssets.Count;
			mProgress.OperationInfo.StatusMessage = syncAssetsData.GetStatusMessage();
			await mProgressStorage.SaveSyncProgressAsync(mProgress).ConfigureAwait(false);
		}

		/// <summary>
		/// On a failed upload, no processed entry is recorded, so a later run retries the item from
		/// scratch. On success, the entry is saved before the event is sent. If the send then
		/// throws, a resumed run finds the entry with HasSentMessage still false and resends
		/// through ProcessAlreadySyncedAssetsAsync.
		/// </summary>
		private async Task<ActionResult> SyncAssetAsync(IBaseItem asset, ItemType assetType, SyncAssetsData syncAssetsData)
		{
			await SyncAssetStartedAsync(asset, syncAssetsData).ConfigureAwait(false);
			NativePreviewUploadResult uploadResult = await UploadNativePreviewAsync(asset, syncAssetsData).ConfigureAwait(false);

			if (uploadResult.HasFailed)
			{
				await NativePreviewUploadFailedAsync(asset, uploadResult).ConfigureAwait(false);
				return ActionResult.Failed;
			}

			ProcessedAssetData processedAssetData = await UploadPreviewsSuccessfulAsync(asset, uploadResult, syncAssetsData).ConfigureAwait(false);
			await SendEventAsync(asset, assetType, uploadResult, processedAssetData).ConfigureAwait(false);
			await SyncAssetFinishedAsync(syncAssetsData).ConfigureAwait(false);

			return ActionResult.Success;
		}

		private async Task SyncAssetStartedAsync(IBaseItem asset, SyncAssetsData syncAssetsData)
		{
			syncAssetsData.CurrentAsset = asset;

			// The attempt count rises on every start and is reset only in SyncAssetFinishedAsync,
			// so failed attempts add up for as long as the progress is kept.
			mProgress.AttempsCount++;
			mProgress.IsSyncingChanges = true;
			mProgress.OperationInfo.StartTime = DateTime.Now;
			mProgress.OperationInfo.CurrentAction = "uploading data to Web Catalog storage";
			mProgress.OperationInfo.StatusMessage = "Now syncing updated metadata";

			// Items listed in NewCatalogedItemsWithCustomPreviews keep the generic metadata
			// message instead of the file-name message.
			if (!mCtx.NewCatalogedItemsWithCustomPreviews.Contains(syncAssetsData.CurrentAsset.Guid))
			{
				mProgress.OperationInfo.StatusMessage = $"Now syncing \"{asset.FileName.Value}\"";
			}

			await mProgressStorage.SaveSyncProgressAsync(mProgress).ConfigureAwait(false);
		}

		private async Task<NativePreviewUploadResult> UploadNativePreviewAsync(IBaseItem asset, SyncAssetsData syncAssetsData)
		{
			syncAssetsData.CurrentAction = SyncAssetsAction.UploadingPreviews;
			mProgress.OperationInfo.StatusMessage = syncAssetsData.GetStatusMessage();
			await mProgressStorage.SaveSyncProgressAsync(mProgress).ConfigureAwait(false);

			// The cancellation token is passed on, so cancellation can also end the upload itself.
			return await mItemPreviewsUploader.UploadNativePreviewAsync(asset, UnavailableImagesStrategy.ReplaceImage, mCancellation).ConfigureAwait(false);
		}

		private async Task<ProcessedAssetData> UploadPreviewsSuccessfulAsync(IBaseItem asset, NativePreviewUploadResult uploadResult, SyncAssetsData syncAssetsData)
		{
			var processedAssetData = ProcessedAssetData.ForAsset(asset, uploadResult.ContentLinks);

			syncAssetsData.CurrentAction = SyncAssetsAction.None;
			mProcessedAssetDataList.Add(processedAssetData);

			mProgress.Data.SetProcessedAssetDataList(mProcessedAssetDataList);
			mProgress.OperationInfo.StatusMessage = syncAssetsData.GetStatusMessage();

			await mProgressStorage.SaveSyncProgressAsync(mProgress).ConfigureAwait(false);

			return processedAssetData;
		}

		/// <summary>
		/// If the stored error already concerns this item, this application's occurrence is removed
		/// and added again and only new errors are merged in. Otherwise the stored error is
		/// replaced by a new one for this item.
		/// </summary>
		private async Task NativePreviewUploadFailedAsync(IBaseItem asset, NativePreviewUploadResult uploadResult)
		{
			var guid = asset.Guid;
			ProgressError progressError = mProgress.Error;

			if (progressError != null
				&& progressError.EntityInfo != null
				&& progressError.EntityInfo.Guid == guid.ToString())
			{
				progressError.RemoveOccurenceForAppGUID(mTeamworkModuleState.ApplicationGUID);
				progressError.AddOccurence(mTeamworkModuleState.ApplicationGUID);
				progressError.AddOnlyIfNew(ErrorInfoFactory.GetErrorsFromUploadResult(uploadResult));
			}
			else
			{
				progressError = ProgressErrorFactory.WhenUploadingAssetPreview(guid, ErrorInfoFactory.GetErrorsFromUploadResult(uploadResult), mTeamworkModuleState.ApplicationGUID);
			}

			mProgress.Error = progressError;

			await mProgressStorage.SaveSyncProgressAsync(mProgress).ConfigureAwait(false);
		}

		private async Task SyncAssetFinishedAsync(SyncAssetsData syncAssetsData)
		{
			IBaseItem asset = syncAssetsData.CurrentAsset;

			// The duration must be read before StartTime is set to null below, since it is derived
			// from the operation start time.
			TimeSpan operationDuration = mProgress.OperationInfo.GetOperationDuration();

			mProgress.ClearError();
			mProgress.ClearAttempsCount();

			mProgress.OperationInfo.StartTime = null;
			mProgress.OperationInfo.CurrentAction = null;

			// The persisted SyncedAssetsCount skips items with custom previews, while the local
			// SynchronizedAssetsCount below counts every finished item.
			if (!mCtx.NewCatalogedItemsWithCustomPreviews.Contains(asset.Guid))
			{
				mProgress.SyncedAssetsCount++;
			}

			var historyEntry = SyncHistoryEntry.ForAsset(asset.FileName.Value, operationDuration, mProgress.CurrentSyncer);
			mProgress.AddToHistory(historyEntry);

			syncAssetsData.CurrentAsset = null;
			// This local count feeds the status message; together with the already-synced items
			// added earlier it moves toward AllAssetsCount.
			syncAssetsData.SynchronizedAssetsCount++;
			syncAssetsData.CurrentAction = SyncAssetsAction.None;

			await mProgressStorage.SaveSyncProgressAsync(mProgress).ConfigureAwait(false);
		}

		private async Task SendEventForAlreadySyncedAssetAsync(IBaseItem asset, ItemType assetType, ProcessedAssetData currentAssetData)
		{
			// The guard stops a resumed run from sending a second catalogued event for an item
			// whose event was already sent.
			if (!currentAssetData.HasSentMessage)
			{
				var catalogedEvent = AssetCataloguedIntegrationEventFactory.ForAsset(mCtx.WebCatalogGuid, asset, assetType, ItemPreviewsData.ForNativePreview(currentAssetData.NativePreviewContentLinks));
				await mWebCatalogsApi.SendEventAsync(mCtx.WebCatalogGuid, catalogedEvent).ConfigureAwait(false);
				currentAssetData.HasSentMessage = true;
				// The change is written back to progress data but not saved to storage here; the
				// save happens in the caller.
				mProgress.Data.SetProcessedAssetDataList(mProcessedAssetDataList);
			}
		}

		private async Task SendEventAsync(IBaseItem asset, ItemType assetType, NativePreviewUploadResult uploadResult, ProcessedAssetData processedAssetData)
		{
			var catalogedEvent = AssetCataloguedIntegrationEventFactory.ForAsset(mCtx.WebCatalogGuid, asset, assetType, ItemPreviewsData.ForNativePreview(uploadResult.ContentLinks));
			await mWebCatalogsApi.SendEventAsync(mCtx.WebCatalogGuid, catalogedEvent).ConfigureAwait(false);

			// HasSentMessage is only set after the send returns, so an exception leaves it false
			// and the event is sent again on a later run.
			processedAssetData.HasSentMessage = true;
			mProgress.Data.SetProcessedAssetDataList(mProcessedAssetDataList);
		}

		private readonly IItemTypeSystem mTypeSystem;
		private readonly IItemsManager mItemsManager;
		private readonly IWebCatalogsApi mWebCatalogsApi;
		private readonly IProgressStorage mProgressStorage;
		private readonly ITeamworkModuleState mTeamworkModuleState;
		private readonly ExecutionChecker mExecutionChecker;
		private readonly ItemPreviewsUploader mItemPreviewsUploader;

		private readonly ProcessTransactionContext mCtx;
		private readonly WebCatalogSyncProgress mProgress;
		private readonly CancellationToken mCancellation;

		private readonly Guid[] mAssetGuids;
		/// <summary>
		/// Not readonly because ExecuteAsync loads it from progress data; the other methods read it
		/// only after that load.
		/// </summary>
		private List<ProcessedAssetData> mProcessedAssetDataList;
	}
}
