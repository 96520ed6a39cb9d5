/*
 * Uploads an item's previews for one web catalog, compares the resulting image links with the
 * previews the catalog already reports for that asset, and sends a single event listing only the
 * previews that are new or whose links changed. ExecuteAsync runs the steps in a fixed order:
 * upload, then fetch the catalog's previews, then compare, then send. It returns the upload result
 * whether or not an event was sent. The item, catalog guid and cancellation token come from a
 * params object that is fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Connecter.Model;
using Connecter.Model.BusinessObjects;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{

	internal class UpdateAllItemPreviewsAction
	{
		private readonly IWebCatalogsApi mWebCatalogsApi;
		private readonly IPreviewsStorage mPreviewsStorage;
		private readonly IItemPreviewsManager mItemPreviewsManager;
		private readonly PreviewMetadataGenerator mPreviewMetadataGenerator;
		private readonly UpdateAllItemPreviewsActionParams mParams;

		private IBaseItem Item => mParams.Item;
		private Guid WebCatalogGuid => mParams.WebCatalogGuid;
		private CancellationToken Cancellation => mParams.Cancellation;


		public UpdateAllItemPreviewsAction(
			IWebCatalogsApi webCatalogsApi,
			IPreviewsStorage previewsStorage,
			IItemPreviewsManager itemPreviewsManager,
			PreviewMetadataGenerator previewMetadataGenerator,
			UpdateAllItemPreviewsActionParams prms)
		{
			mWebCatalogsApi = webCatalogsApi;
			mPreviewsStorage = previewsStorage;
			mItemPreviewsManager = itemPreviewsManager;
			mPreviewMetadataGenerator = previewMetadataGenerator;
			mParams = prms;
		}


		public async Task<ItemPreviewsUploadResult> ExecuteAsync()
		{
			var uploadPreviewsResult =
				await UploadPreviewsAsync().ConfigureAwait(continueOnCapturedContext: false);
			// The catalog's previews are fetched after the upload, so the links just produced are
			// compared against what the catalog held before this event.
			var previewsInWebCatalog =
				await mWebCatalogsApi
				.GetPreviewsForAssetAsync(WebCatalogGuid, Item.Guid)
				.ConfigureAwait(false);

			var previewsToUpdate = ProcessChangesInPreviews(previewsInWebCatalog, uploadPreviewsResult);
			// When no preview differs, no event is sent at all.
			if (previewsToUpdate.Any())
				await SendPreviewsUpdatedEventAsync(previewsToUpdate)
					.ConfigureAwait(continueOnCapturedContext: false);

			return uploadPreviewsResult;
		}
		private async Task<ItemPreviewsUploadResult> UploadPreviewsAsync()
		{
			var previewsUploader =
				new ItemPreviewsUploader(
					mPreviewsStorage,
					mItemPreviewsManager,
					mPreviewMetadataGenerator,
					WebCatalogGuid);

			// The cancellation token is passed only to this upload call.
			var uploadPreviewsResult =
				await previewsUploader.UploadPreviewsAsync(
					Item,
					UnavailableImagesStrategy.ReplaceImage,
					Cancellation)
				.ConfigureAwait(continueOnCapturedContext: false);
			return uploadPreviewsResult;
		}
		private IEnumerable<IntegrationEventPreviewData> ProcessChangesInPreviews(
			IEnumerable<WebCatalogAssetPreviewInfo> previewsInWebCatalog,
			ItemPreviewsUploadResult uploadPreviewsResult)
		{
			var itemPreviewsData = ItemPreviewsDataFactory.FromUploadResult(uploadPreviewsResult);
			var previewDataList = new List<IntegrationEventPreviewData>();
			// Custom previews are collected before the native one, but the event sorts them by
			// Index, so this order does not reach the catalog.
			ProcessCustomPreviewsForChanes(itemPreviewsData, previewsInWebCatalog, previewDataList);
			ProcessNativePreviewForChanges(itemPreviewsData, previewsInWebCatalog, previewDataList);

			return previewDataList;
		}
		private void ProcessNativePreviewForChanges(
			ItemPreviewsData itemPreviewsData,
			IEnumerable<WebCatalogAssetPreviewInfo> previewsInWebCatalog,
			List<IntegrationEventPreviewData> previewDataList)
		{
			// A native preview with no data or no image links is never reported.
			if (itemPreviewsData.NativePreviewData != null && itemPreviewsData.NativePreviewData.HasImageLinks)
			{
				var contentLinks = itemPreviewsData.NativePreviewData.ImageLinks;
				var previwInfo =
					previewsInWebCatalog
					.FirstOrDefault(p => p.IsNativePreview);

				// A preview the catalog does not know yet counts as changed, just as differing
				// links do.
				if (previwInfo == null || HasChangesInContentLinks(contentLinks, previwInfo))
				{
					// The native entry needs the item's native preview for its Index; without it
					// nothing is added, even when the links changed.
					if (Item.NativePreview != null)
					{
						previewDataList.Add(
							IntegrationEventPreviewData
							.ForNativePreview(
								Item.FilePath,
								itemPreviewsData.NativePreviewData,
								Item.NativePreview.Index));
					}
				}
			}
		}
		private void ProcessCustomPreviewsForChanes(
			ItemPreviewsData itemPreviewsData,
			IEnumerable<WebCatalogAssetPreviewInfo> previewsInWebCatalog,
			List<IntegrationEventPreviewData> previewDataList)
		{
			foreach (var customPreviewData in itemPreviewsData.CustomPreviewDataList)
			{
				var contentLinks = customPreviewData.ImageLinks;
				var previewInfo =
					previewsInWebCatalog
					.FirstOrDefault(p => p.Guid == customPreviewData.Preview.Guid);

				// Entries with null links are skipped. A missing catalog entry or differing links
				// adds the entry.
				if (contentLinks != null && (previewInfo == null || HasChangesInContentLinks(contentLinks, previewInfo)))
					previewDataList.Add(IntegrationEventPreviewData.ForCustomPreview(customPreviewData));
			}
		}
		private bool HasChangesInContentLinks(ImageFileContentLinks contentLinks, WebCatalogAssetPreviewInfo previewInfo)
		{
			// The comparison is ordinal and two nulls compare equal. For example, the same
			// thumbnail but a different full-size link still returns true.
			return !string.Equals(previewInfo.ThumbnailImageLink, contentLinks.ThumbnailImageLink)
				|| !string.Equals(previewInfo.FullsizeImageLink, contentLinks.FullSizeImageLink);
		}
		private async Task SendPreviewsUpdatedEventAsync(IEnumerable<IntegrationEventPreviewData> nativePreviewDataToUpdate)
		{
			var event2Send =
				AssetPreviewsUpdatedIntegrationEvent.ForAsset(
					WebCatalogGuid,
					Item.Guid,
					nativePreviewDataToUpdate
					.OrderBy(p => p.Index)
					.ToArray());
			await mWebCatalogsApi
				.SendEventAsync(WebCatalogGuid, event2Send)
				.ConfigureAwait(continueOnCapturedContext: false);
		}
	}
	/// <summary>
	/// The setters are private and only the constructor assigns them, so values stay fixed for the
	/// action's lifetime.
	/// </summary>
	internal class UpdateAllItemPreviewsActionParams
	{
		public IBaseItem Item { get; private set; }
		public Guid WebCatalogGuid { get; private set; }
		public CancellationToken Cancellation { get; private set; }


		public UpdateAllItemPreviewsActionParams(IBaseItem item, Guid webCatalogGuid, CancellationToken cancellation)
		{
			Item = item;
			WebCatalogGuid = webCatalogGuid;
			Cancellation = cancellation;
		}
	}
}
