/*
 * Handles one workspace event announcing new previews for an item. It marks the shared catalog
 * sync progress as started and saves it, then looks up each announced preview as a custom preview
 * and uploads the ones found for the asset. If every upload succeeds, it sends an integration
 * event to the web catalog and records the finished sync in the progress history. The
 * WebCatalogSyncProgress object comes from the transaction context and is saved to progress
 * storage after each phase. If no custom previews are found, it returns Success without uploading.
 * If any upload fails, it records an error on the progress and returns Failed.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	using Connecter;
	using Connecter.Components.WebCatalogsEventsDispatcher;
	using Connecter.IO;
	using Connecter.Model;
	using Connecter.Model.BusinessObjects;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;

	/// <summary>
	/// Handling a <see cref="ItemPreviewsAddedWorkspaceEvent"/> event.
	/// </summary>
	/// <remarks>
	/// It will discover the custom previews of the item and upload them.
	/// </remarks>
	class HandleItemPreviewsAddedAction
	{
		private readonly IWebCatalogsApi mWebCatalogsApi;
		private readonly IProgressStorage mProgressStorage;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly ITeamworkModuleState mTeamworkModuleState;
		private readonly ItemPreviewsUploader mItemPreviewsUploader;
		private readonly Guid mWebCatalogGuid;
		private readonly WebCatalogSyncProgress mProgress;
		private readonly CancellationToken mCancellation;
		private readonly SyncerInfo mCurrentSyncer;
		private readonly ProcessTransactionContext mCtx;

		private Guid mAssetGuid;
		private FileName mAssetFileName;
		private NewPreviewInfo[] mNewPreviews;

		public HandleItemPreviewsAddedAction(IWebCatalogsApi webCatalogsApi,
			IProgressStorage progressStorage,
			IItemPreviewsManager itemPreviewsManager,
			ItemPreviewsUploader itemPreviewsUploader,
			ITeamworkModuleState teamworkModuleState,
			ProcessTransactionContext ctx)
		{
			this.mWebCatalogsApi = webCatalogsApi;
			this.mProgressStorage = progressStorage;
			this.mItemPreviewsManager = itemPreviewsManager;
			this.mItemPreviewsUploader = itemPreviewsUploader;
			this.mTeamworkModuleState = teamworkModuleState;
			this.mCtx = ctx;
			this.mWebCatalogGuid = ctx.WebCatalogGuid;
			this.mProgress = ctx.Progress;
			this.mCancellation = ctx.Cancellation;
			this.mCurrentSyncer = ctx.CurrentSyncer;
			// The cast throws InvalidCastException when the context carries any other event type,
			// so this action must only be built for preview-added events.
			var pkg = (ItemPreviewsAddedWorkspaceEvent)ctx.Event;
			this.mAssetGuid = pkg.ItemGuid.ToGuid();
			this.mAssetFileName = pkg.ItemFileName();
			this.mNewPreviews = pkg.Previews;
		}

		/// <summary>
		/// Processes the action.
		/// </summary>
		public async Task<ActionResult> ExecuteAsync()
		{
			await this.ProcessStartedAsync().ConfigureAwait(false);

			var customPreviews = await this.GetCustomPreviewsAsync().ConfigureAwait(false);
			// Returning here skips both SendEventAsync and ProcessFinished. The start time and
			// current action set in ProcessStartedAsync are therefore left in place.
			if (customPreviews.Count == 0)
			{
				return ActionResult.Success;
			}

			var uploadResults = await this.TryUploadCustomPreviewsAsync(customPreviews).ConfigureAwait(false);
			// The failure was already written to progress inside TryUploadCustomPreviewsAsync.
			// This check only stops before the event is sent, so a partial upload produces no
			// integration event and no history entry.
			if (uploadResults.Any(r => r.HasFailed))
			{
				return ActionResult.Failed;
			}

			await this.SendEventAsync(uploadResults).ConfigureAwait(false);

			// Mark the sync as finished
			await this.ProcessFinished().ConfigureAwait(false);

			return ActionResult.Success;
		}

		private async Task ProcessStartedAsync()
		{
			// The attempt count grows on every execution, including ones that later fail or find
			// no custom previews.
			this.mProgress.AttempsCount += 1;
			this.mProgress.IsSyncingChanges = true;
			this.mProgress.OperationInfo.StartTime = DateTime.Now;
			this.mProgress.OperationInfo.CurrentAction = "uploading data to Web Catalog storage";
			this.mProgress.OperationInfo.StatusMessage = $"Now syncing \"{this.mAssetFileName.Value}\"";
			await this.mProgressStorage.SaveSyncProgressAsync(this.mProgress)
						.ConfigureAwait(false);
		}

		private async Task<IReadOnlyList<ICustomImagePreview>> GetCustomPreviewsAsync()
		{
			var customPreviews = new List<ICustomImagePreview>();
			foreach (var newPreview in this.mNewPreviews)
			{
				// Checked before each lookup, so cancellation stops the loop between previews by
				// throwing OperationCanceledException out of ExecuteAsync.
				this.mCancellation.ThrowIfCancellationRequested();
				var customPreview = await this.mItemPreviewsManager.GetCustomPreviewByGuidAsync(
					newPreview.Guid.ToGuid(), this.mCancellation)
						.ConfigureAwait(false);
				// Previews the manager doesn't resolve come back null and are skipped. For
				// example, three announced previews with one unknown yield a list of two.
				if (customPreview != null)
				{
					customPreviews.Add(customPreview);
				}
			}

			return customPreviews;
		}

		private async Task<IEnumerable<CustomPreviewUploadResult>> TryUploadCustomPreviewsAsync(
			IReadOnlyList<ICustomImagePreview> customPreivews)
		{
			var uploadResults = await this.mItemPreviewsUploader.UploadCustomImagePreviewsAsync(
				this.mAssetGuid,
				customPreivews,
				UnavailableImagesStrategy.ReplaceImage,
				this.mCancellation).ConfigureAwait(false);

			// any failed uploads?
			if (uploadResults.Any(r => r.HasFailed))
			{
				await this.ProcessFailedPreviewUploadsAsync(uploadResults).ConfigureAwait(false);
			}

			return uploadResults;
		}

		private async Task ProcessFailedPreviewUploadsAsync(IEnumerable<CustomPreviewUploadResult> uploadResults)
		{
			// Only the first failed result is reported. Any other failures in the same batch never
			// reach the progress error.
			var failedPreview = uploadResults.First(r => r.HasFailed);
			await this.OnItemPreviewUploadErrorAsync(failedPreview).ConfigureAwait(false);
		}

		private async Task SendEventAsync(IEnumerable<CustomPreviewUploadResult> uploadResults)
		{
			// Each upload result becomes a CustomPreviewData that pairs the preview with its
			// content links.
			var evt = AssetPreviewsAddedIntegrationEvent.ForAsset(this.mWebCatalogGuid,
				this.mAssetGuid, uploadResults.Select(r => new CustomPreviewData(r.Preview, r.ContentLinks)));

			await this.mWebCatalogsApi.SendEventAsync(this.mWebCatalogGuid, evt)
				.ConfigureAwait(false);
		}

		private async Task ProcessFinished()
		{
			// Mark the sync as finished
			var syncDuration = this.mProgress.OperationInfo.GetOperationDuration();
			this.mProgress.OperationInfo.StartTime = null;
			this.mProgress.OperationInfo.CurrentAction = null;
			// The synced-assets counter rises only for assets the context lists as newly cataloged
			// with custom previews. Other assets still get a history entry.
			if (this.mCtx.NewCatalogedItemsWithCustomPreviews.Contains(this.mAssetGuid))
			{
				this.mProgress.SyncedAssetsCount += 1;
			}
			this.mProgress.AddToHistory(
				SyncHistoryEntry.ForAsset(
					this.mAssetFileName.Value,
					syncDuration,
					this.mCurrentSyncer));
			await this.mProgressStorage.SaveSyncProgressAsync(this.mProgress).ConfigureAwait(false);
		}

		protected async Task OnItemPreviewUploadErrorAsync(CustomPreviewUploadResult uploadResult)
		{
			// Get or create error
			var assetGuid = uploadResult.AssetGuid;
			var error = this.mProgress.Error;
			// An existing error is reused only when its entity refers to this same asset, compared
			// as a GUID string. Otherwise it is replaced by a new error built for this asset.
			if (error != null && error.EntityInfo != null && error.EntityInfo.Guid == assetGuid.ToString())
			{
				// Removing and then re-adding this application's occurrence refreshes it on the
				// existing error.
				error.RemoveOccurenceForAppGUID(this.mTeamworkModuleState.ApplicationGUID);
				error.AddOccurence(this.mTeamworkModuleState.ApplicationGUID);
				// Adding local errors would alter the old error. If the local errors are from different places this alters the joined error.
				// It's okay when changes has been alredy performed. But better to avoid it.
				error.AddOnlyIfNew(ErrorInfoFactory.GetErrorsFromUploadResult(uploadResult));
			}
			else
			{
				error = ProgressErrorFactory.WhenUploadingAssetPreview(assetGuid, ErrorInfoFactory.GetErrorsFromUploadResult(uploadResult), this.mTeamworkModuleState.ApplicationGUID);
			}
			// The error is stored on the progress object and persisted by the save that follows.
			this.mProgress.Error = error;

			await this.mProgressStorage.SaveSyncProgressAsync(this.mProgress).ConfigureAwait(false);
		}
	}
}
