/*
 * Stores web-catalog preview images and their metadata as plain files in a desktop working folder,
 * not on a remote service. The constructor deletes and recreates the Previews folder, so each
 * instance starts with no stored previews. Every preview gets its own folder, named by asset GUID
 * and then by preview kind; the web catalog GUID plays no part in any path. UploadAsync writes a
 * thumbnail, a full-size image and metadata.json, and returns their local paths as the content
 * links. GetMetadataAsync reads metadata.json back and returns null when it is absent.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model.BusinessObjects;
using static Connecter.Serializers;
using sybelio.IO;
using Connecter.ImageProcessing;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    class LocalDirectoryPreviewsStorage : IPreviewsStorage
    {
        readonly IFileSystem mFileSystem;
        readonly PreviewImageUploadSizeSpecification mSizeSpecification;
        readonly DirectoryPath mPreviewsStorageDirectory;

        public LocalDirectoryPreviewsStorage(IFileSystem fileSystem, 
            PreviewImageUploadSizeSpecification sizeSpecification)
        {
            mFileSystem = fileSystem;
	        mSizeSpecification = sizeSpecification;
            // The resulting layout is Desktop/WebCatalogsWorkingDir/Previews. All preview folders
            // are created beneath it.
            mPreviewsStorageDirectory = StringUtil.ToDirectoryPath (Environment.GetFolderPath (Environment.SpecialFolder.DesktopDirectory)).GetChildDirectoryPath(
                new[] { "WebCatalogsWorkingDir", "Previews" });

            // Clearing the folder here discards every preview and metadata file left by an earlier
            // instance, before the empty folder is created again.
            if(mFileSystem.DirectoryExists(mPreviewsStorageDirectory))
            {
                mFileSystem.DeleteDirectory(mPreviewsStorageDirectory.FullPath, false, false);
            }
            mFileSystem.CreateDirectoryIfNotExists(mPreviewsStorageDirectory);
        }

        public async Task<ImageMetadata> GetMetadataAsync(Guid webCatalogGuid,
                                                   Guid assetGuid,
                                                   ItemPreviewDetails previewDetails)
        {
            // For asset A and a non-additional preview, this resolves to
            // Previews/A/Native/metadata.json. Only a file that already exists is read.
            FilePath metadataFilePath = GetPreviewDirectoryPath(assetGuid, previewDetails).GetFilePath("metadata.json");
            bool isMetadataPresent = await mFileSystem.FileExistsAsync(metadataFilePath).ConfigureAwait(false);
            if (isMetadataPresent)
            {
                var metadata = await mFileSystem.ReadFileBytesAsync(metadataFilePath).ConfigureAwait(false);
                // The stored bytes are the JSON written by SaveMetadataAsync and are deserialized
                // back to an ImageMetadata.
                return JSON.DeserializeFromBytes<ImageMetadata>(metadata);
            }
            return null;
        }

        #region Upload Image

        public Task UploadMetadataAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails,
            ImageMetadata imageMetadata, CancellationToken cancellation)
        {
            DirectoryPath previewDirectoryPath = GetPreviewDirectoryPath(assetGuid, previewDetails);
            // The preview folder may not exist yet for a new asset or preview, so it is created
            // before the metadata file is written into it.
            mFileSystem.CreateDirectoryIfNotExists(previewDirectoryPath);
            return SaveMetadataAsync(previewDirectoryPath, imageMetadata);
        }

        public async Task<ImageFileContentLinks> UploadAsync(Guid webCatalogGuid, Guid assetGuid,
            ItemPreviewDetails previewDetails,
            BitmapSource thumbnail, BitmapSource fullSizeImage, ImageMetadata imageMetadata, CancellationToken cancellation)
        {
            DirectoryPath previewDirectoryPath = GetPreviewDirectoryPath(assetGuid, previewDetails);
            mFileSystem.CreateDirectoryIfNotExists(previewDirectoryPath);

            // Both image files are saved without an extension, under fixed names inside the
            // preview folder. A repeated upload for the same asset and preview therefore writes to
            // the same paths again.
            FilePath thumbnailFilePath = previewDirectoryPath.GetFilePath("thumbnail");
            FilePath fullSizeFilePath = previewDirectoryPath.GetFilePath("fullsize");

            // The thumbnail is encoded as given, while the full-size image goes through
            // ProcessImage and may be scaled down. The metadata is written last, after both
            // images.
            await mFileSystem.WriteDataToFileAsync(thumbnailFilePath, thumbnail.ConvertToBytes()).ConfigureAwait(false);
            await mFileSystem.WriteDataToFileAsync(fullSizeFilePath, ProcessImage(fullSizeImage)).ConfigureAwait(false);
            await SaveMetadataAsync(previewDirectoryPath, imageMetadata).ConfigureAwait(false);

            // The returned links are local file system paths, not URLs, and they point at the two
            // files just written.
            return new ImageFileContentLinks(thumbnailFilePath.FullPath, fullSizeFilePath.FullPath);
        }

        async Task  SaveMetadataAsync(DirectoryPath previewDirectoryPath, ImageMetadata imageMetadata)
        {
            FilePath metadataFilePath = previewDirectoryPath.GetFilePath("metadata.json");
            await mFileSystem.WriteDataToFileAsync(metadataFilePath, JSON.SerializeToBytes(imageMetadata)).ConfigureAwait(false);
        }

        #endregion

        #region Present and Transient Image Misc Methods

        /// <summary>
        /// Additional previews are kept apart by their own GUID. Every other preview type shares
        /// the single "Native" folder of its asset, so a second non-additional preview overwrites
        /// the first.
        /// </summary>
        DirectoryPath GetPreviewDirectoryPath(Guid assetGuid, ItemPreviewDetails previewDetails)
        {
            return mPreviewsStorageDirectory.GetChildDirectoryPath(new[]
                {
                    assetGuid.ToString(),
                    previewDetails.Type == ItemPreviewType.Additional ? previewDetails.Guid.ToString() : "Native"
                });
        }

        byte[] ProcessImage(BitmapSource image)
        {
            // An image that meets the size specification is encoded unchanged. Otherwise it is
            // first resized to the specification's MaxSize.
            return mSizeSpecification.IsSatisfiedBy(image)
                       ? image.ConvertToBytes()
                       : ImageResizer.Resize(image, mSizeSpecification.MaxSize).ConvertToBytes();
        }

        #endregion

        public Task DeleteAllAssetPreviewsAsync(Guid webCatalogGuid, Guid assetGuid)
        {
            throw new NotImplementedException();
        }

        public Task DeletePreviewAsync(Guid webCatalogGuid, Guid assetGuid, ItemPreviewDetails previewDetails)
        {
            throw new NotImplementedException();
        }
    }
}
