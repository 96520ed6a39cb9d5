/*
 * Manages an asset's preview files in a web catalog through an injected storage provider. Each
 * public operation first resolves storage paths through StorageSchema from the catalog guid, asset
 * guid and preview details. It then uploads, downloads, shares or deletes files at those paths.
 * Uploading writes the thumbnail, the full-size image and a metadata file in turn, then shares the
 * two image paths to produce content links.
 */
using System;
using System.Windows.Media.Imaging;

using System.Threading;
using System.Threading.Tasks;

using Connecter.Model.BusinessObjects;

using static Connecter.Serializers;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	/// <summary>
	/// Uploads the parts for asset's front-end preview.
	/// </summary>
	internal class PreviewsStorage : IPreviewsStorage
	{
		public PreviewsStorage(IStorageProvider storageProvider, 
		                       PreviewImageUploadSizeSpecification sizeSpecification)
		{
			mStorageProvider = storageProvider;
			mSizeSpecification = sizeSpecification;
		}




		/// <summary>
		/// Only computes paths and never touches the storage provider, so the returned paths may
		/// name files that have not been uploaded yet.
		/// </summary>
		public PreviewPaths GetPathsForPreview(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails)
		{
			return StorageSchema.GetPathsForPreview(webCatalogGuid, assetGuid, previewDetails);
		}


		/// <summary>
		/// Generates the new content links for the asset's preview.
		/// </summary>
		/// <returns>A <see cref="Task"/> that when finishes the requested link.</returns>
		/// <param name="previewPaths">Preview paths.</param>
		public async Task<ImageFileContentLinks> GenerateContentLinksAsync(PreviewPaths previewPaths)
		{
			// The two shares run one after the other: the full-size share starts only after the
			// thumbnail share completes. If the first share throws, no full-size link is
			// requested.
			var thumbnailPath = await mStorageProvider.ShareFileAsync(previewPaths.ThumbnailPath)
				.ConfigureAwait(false);

			var fullSizePath = await mStorageProvider.ShareFileAsync(previewPaths.FullSizePath)
				.ConfigureAwait(false);

			return new ImageFileContentLinks(thumbnailPath, fullSizePath);
		}


		public async Task<ImageMetadata> GetMetadataAsync(PreviewPaths previewPaths)
		{
			var downloadResult = await mStorageProvider.DownloadFileAsync(previewPaths.MetadataFilePath)
				.ConfigureAwait(false);

			// A failed download returns null instead of throwing, so callers must check for null.
			// The bytes are deserialized only when the download succeeded.
			return downloadResult.IsSuccessful ?
				Serializers.JSON.DeserializeFromBytes<ImageMetadata>(downloadResult.FileContent) :
				null;
		}


		/// <summary>
		/// Resolves the same paths that UploadAsync writes to, then reuses the path-based overload,
		/// so both overloads read the same metadata file.
		/// </summary>
		public async Task<ImageMetadata> GetMetadataAsync(Guid webCatalogGuid, 
		                                                  Guid assetGuid, 
		                                                  ItemPreviewDetails previewDetails)
		{
			var previewPaths = StorageSchema.GetPathsForPreview(webCatalogGuid, assetGuid, previewDetails);

			return await GetMetadataAsync(previewPaths).ConfigureAwait(false);
		}



		public async Task UploadMetadataAsync(Guid webCatalogGuid,
		                                      Guid assetGuid,
		                                      ItemPreviewDetails previewDetails,
		                                      ImageMetadata imageMetadata,
		                                      CancellationToken cancellation)
		{
			// Writes only the metadata file; the images and their content links are left as they
			// are.
			var previewPaths = StorageSchema.GetPathsForPreview(webCatalogGuid, assetGuid, previewDetails);
			await UploadImageMetadataAsync(previewPaths, imageMetadata, cancellation).ConfigureAwait(false);
		}



		/// <summary>
		/// Uploads the given asset to the remote storage and generates the content links 
		/// for its preview.
		/// </summary>
		/// <returns>A <see cref="Task"/> that when finishes will provide the links to the 
		/// uploaded images.</returns>
		/// <param name="webCatalogGuid">The web catalog guid.</param>
		/// <param name="assetGuid">The asset guid.</param>
		/// <param name="previewDetails">Preview details.</param>
		/// <param name="thumbnail">Thumbnail to upload.</param>
		/// <param name="fullSizeImage">Full size image to upload.</param>
		/// <param name="imageMetadata">Image metadata (.meta file source).</param>
		/// <param name="cancellation">Cancellation.</param>
		public async Task<ImageFileContentLinks> UploadAsync(Guid webCatalogGuid,
		                                                     Guid assetGuid,
		                                                     ItemPreviewDetails previewDetails,
		                                                     BitmapSource thumbnail,
		                                                     BitmapSource fullSizeImage,
		                                                     ImageMetadata imageMetadata,
		                                                     CancellationToken cancellation)
		{
			// Each upload is awaited before the next starts, so a failure part way leaves the
			// earlier files in storage and skips the later ones. Links are generated only after
			// all three uploads finish, and that step does not receive the cancellation token.
			var previewPaths = StorageSchema.GetPathsForPreview(webCatalogGuid, assetGuid, previewDetails);

			await UploadThumbnailAsync(previewPaths, thumbnail, cancellation).ConfigureAwait(false);
			await UploadFullSizeImageAsync(previewPaths, fullSizeImage, cancellation).ConfigureAwait(false);
			await UploadImageMetadataAsync(previewPaths, imageMetadata, cancellation).ConfigureAwait(false);

			return await GenerateContentLinksAsync(previewPaths).ConfigureAwait(false);
		}


		public async Task DeletePreviewAsync(Guid webCatalogGuid, Guid assetGuid, 
		                                     ItemPreviewDetails previewDetails)
		{
			var paths = StorageSchema.GetPathsForPreview(webCatalogGuid, assetGuid, previewDetails);
			// Removes the folder of this one preview; DeleteAllAssetPreviewsAsync removes the
			// asset's whole folder instead.
			await mStorageProvider.DeleteFolderAsync(paths.PreviewFolderPath).ConfigureAwait(false);
		}



		public async Task DeleteAllAssetPreviewsAsync(Guid webCatalogGuid, Guid assetGuid)
		{
			var assetFolderPath = StorageSchema.GetAssetFolderPath(webCatalogGuid, assetGuid);
			await mStorageProvider.DeleteFolderAsync(assetFolderPath).ConfigureAwait(false);
		}




		private Task UploadThumbnailAsync(PreviewPaths previewPaths, 
		                                  BitmapSource thumbnail, 
		                                  CancellationToken cancellation)
		{
			// Unlike the full-size image, the thumbnail is encoded as given, without checking it
			// against the size specification.
			var thumbnailData = thumbnail.GetImageData();

			return mStorageProvider.UploadFileAsync(previewPaths.ThumbnailPath, 
													thumbnailData, 
													cancellation);
		}


		private Task UploadFullSizeImageAsync(PreviewPaths previewPaths, 
		                                      BitmapSource fullSizeImage, 
		                                      CancellationToken cancellation)
		{
			// The image may be resized before encoding; see ProcessImage.
			var data = ProcessImage(fullSizeImage);

			return mStorageProvider.UploadFileAsync(previewPaths.FullSizePath, data, cancellation);
		}


		private Task UploadImageMetadataAsync(PreviewPaths previewPaths,
		                                      ImageMetadata imageMetadata,
		                                      CancellationToken cancellation)
		{
			// Uses the same JSON serializer that GetMetadataAsync uses to read the file back, so
			// the two stay compatible.
			var metadataFileData = JSON.SerializeToBytes(imageMetadata);

			return mStorageProvider.UploadFileAsync(previewPaths.MetadataFilePath,
			                                        metadataFileData, cancellation);
		}


		/// <summary>
		/// Returns encoded bytes for the full-size upload. An image that satisfies the size
		/// specification is encoded unchanged. Any other image is first resized using the
		/// specification's MaxSize, then encoded.
		/// </summary>
		private byte[] ProcessImage(BitmapSource image)
		{
			// We can upload it as is.
			if (mSizeSpecification.IsSatisfiedBy(image))
			{
				return image.GetImageData();
			}

			var resized = image.Resize(mSizeSpecification.MaxSize);
			return resized.GetImageData();
		}




		/// <summary>
		/// Set once in the constructor and shared by every upload, download, share and delete call.
		/// </summary>
		private readonly IStorageProvider mStorageProvider;
		/// <summary>
		/// Used only by ProcessImage to decide whether a full-size image needs resizing and to what
		/// maximum size.
		/// </summary>
		private readonly PreviewImageUploadSizeSpecification mSizeSpecification;
	}
}
