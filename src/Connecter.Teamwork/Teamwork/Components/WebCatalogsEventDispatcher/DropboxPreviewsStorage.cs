/*
 * Stores web catalog preview images and their metadata in Dropbox under one access token. Each
 * public method first turns the catalog, asset and preview identifiers into Dropbox paths through
 * DropboxPathsProvider, then calls DropboxFileService for each file or folder. An upload writes
 * the thumbnail, the full-size image and the JSON metadata one after another, then creates share
 * links for the two images. Metadata is serialized to JSON on upload and deserialized from the
 * downloaded bytes on read.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Model.BusinessObjects;
using Connecter.Teamwork.Components.VersionControlSystem.Dropbox;
using static Connecter.Serializers;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{

	class DropboxPreviewsStorage : IPreviewsStorage
	{

		public DropboxPreviewsStorage(string accessToken, PreviewImageUploadSizeSpecification sizeSpecification)
		{
			mAccessToken = accessToken;
			mSizeSpecification = sizeSpecification;
		}


		public async Task<ImageMetadata> GetMetadataAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails)
		{
			var dropboxPaths = DropboxPathsProvider.GetDropboxPathsForPreview(webCatalogGuid, assetGuid, previewDetails);
			var bytes = await DropboxFileService.DownloadFileAsync(mAccessToken, dropboxPaths.MetadataFilePath).ConfigureAwait(false);
			// A null download result is passed back as null metadata instead of being
			// deserialized.
			return bytes == null ? null : JSON.DeserializeFromBytes<ImageMetadata>(bytes);
		}

		public async Task UploadMetadataAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails, ImageMetadata imageMetadata, CancellationToken cancellation)
		{
			var dropboxPaths = DropboxPathsProvider.GetDropboxPathsForPreview(webCatalogGuid, assetGuid, previewDetails);
			await UploadImageMetadataAsync(dropboxPaths, imageMetadata, cancellation).ConfigureAwait(false);
		}

		/// <summary>
		/// The steps run strictly in sequence; if one upload throws, later files are not written
		/// and no links are created, while files already uploaded stay in place.
		/// </summary>
		public async Task<ImageFileContentLinks> UploadAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails, BitmapSource thumbnail, BitmapSource fullSizeImage, ImageMetadata imageMetadata, CancellationToken cancellation)
		{
			var dropboxPaths = DropboxPathsProvider.GetDropboxPathsForPreview(webCatalogGuid, assetGuid, previewDetails);
			await UploadThumbnailAsync(dropboxPaths, thumbnail, cancellation).ConfigureAwait(false);
			await UploadFullSizeImageAsync(dropboxPaths, fullSizeImage, cancellation).ConfigureAwait(false);
			await UploadImageMetadataAsync(dropboxPaths, imageMetadata, cancellation).ConfigureAwait(false);
			// Links are requested last, after both image files have been written to the paths they
			// point to.
			return await GenerateDropboxLinksAsync(dropboxPaths).ConfigureAwait(false);
		}

		public async Task DeletePreviewAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails)
		{
			var dropboxPaths = DropboxPathsProvider.GetDropboxPathsForPreview(webCatalogGuid, assetGuid, previewDetails);
			// Removes the preview's folder in one call rather than deleting its files one by one.
			await DropboxFileService.DeleteFolderAsync(mAccessToken, dropboxPaths.PreviewFolderPath).ConfigureAwait(false);
		}

		public async Task DeleteAllAssetPreviewsAsync(Guid webCatalogGuid, Guid assetGuid)
		{
			var assetPreviewsFolderPath = DropboxPathsProvider.GetAssetFolderPath(webCatalogGuid, assetGuid);
			await DropboxFileService.DeleteFolderAsync(mAccessToken, assetPreviewsFolderPath).ConfigureAwait(false);
		}


		private Task UploadThumbnailAsync(PreviewDropboxPaths previewDropboxPaths, BitmapSource thumbnail, CancellationToken cancellation)
		{
			// The thumbnail is uploaded at its given size; only the full-size image passes through
			// ProcessImage.
			return DropboxFileService.UploadFileAsync(mAccessToken, previewDropboxPaths.ThumbnailPath, thumbnail.GetImageData(), cancellation);
		}

		private Task UploadFullSizeImageAsync(PreviewDropboxPaths previewDropboxPaths, BitmapSource fullSizeImage, CancellationToken cancellation)
		{
			return DropboxFileService.UploadFileAsync(mAccessToken, previewDropboxPaths.FullSizePath, ProcessImage(fullSizeImage), cancellation);
		}

		private Task UploadImageMetadataAsync(PreviewDropboxPaths previewDropboxPaths, ImageMetadata imageMetadata, CancellationToken cancellation)
		{
			var metadataBytes = JSON.SerializeToBytes(imageMetadata);
			return DropboxFileService.UploadFileAsync(mAccessToken, previewDropboxPaths.MetadataFilePath, metadataBytes, cancellation);
		}

		private async Task<ImageFileContentLinks> GenerateDropboxLinksAsync(PreviewDropboxPaths dropboxPaths)
		{
			var thumbnailLink = await DropboxFileService.ShareFileAsync(mAccessToken, dropboxPaths.ThumbnailPath).ConfigureAwait(false);
			var fullSizeLink = await DropboxFileService.ShareFileAsync(mAccessToken, dropboxPaths.FullSizePath).ConfigureAwait(false);
			return new ImageFileContentLinks(thumbnailLink, fullSizeLink);
		}

		/// <summary>
		/// Returns the image bytes unchanged when the size specification accepts the image;
		/// otherwise it resizes the image to the specification's MaxSize first and encodes the
		/// result.
		/// </summary>
		private byte[] ProcessImage(BitmapSource image)
		{
			if (mSizeSpecification.IsSatisfiedBy(image))
			{ return image.GetImageData(); }
			else
			{
				var resizedImage = image.Resize(mSizeSpecification.MaxSize);
				return resizedImage.GetImageData();
			}
		}


		private readonly PreviewImageUploadSizeSpecification mSizeSpecification;
		/// <summary>
		/// Set once in the constructor and passed on every Dropbox call.
		/// </summary>
		private readonly string mAccessToken;
	}

}
