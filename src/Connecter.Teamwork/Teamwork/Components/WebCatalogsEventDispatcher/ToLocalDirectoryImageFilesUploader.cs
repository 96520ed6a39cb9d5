/*
 * Stands in for an image uploader by writing preview files into a WebCatalogsWorkingDir/Previews
 * folder on the Desktop. UploadAsync writes a thumbnail, a full-size image and metadata.json into
 * one subfolder per item and preview, then returns those files' full local paths as the links.
 * GetMetadataAsync reads that metadata.json back, or gives null when nothing was written for that
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.IO;
using static Connecter.Serializers;
using Connecter;
using sybelio.IO;
using Connecter.Model.BusinessObjects;
using System.Windows.Media.Imaging;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
	class ToLocalDirectoryImageFilesUploader : IImageFilesUploader
	{
        public ToLocalDirectoryImageFilesUploader(IFileSystem fileSystem)
        {
            mFileSystem = fileSystem;
            mPreviewsStorageDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory).ToDirectoryPath().GetChildDirectoryPath(new[] { "WebCatalogsWorkingDir", "Previews" });
            // Deleting before creating leaves an empty folder each time an instance is built, so
            // files written by an earlier instance are gone.
            if (mFileSystem.DirectoryExists(mPreviewsStorageDirectory)) mFileSystem.DeleteDirectory(mPreviewsStorageDirectory.FullPath, false, false);
            mFileSystem.CreateDirectoryIfNotExists(mPreviewsStorageDirectory);
        }

        public async Task<ImageMetadata> GetMetadataAsync(IBaseItem item, IItemPreview preview)
        {
            var metadataPath = GetPreviewDirectoryPath(item, preview).GetFilePath("metadata.json");
            bool FileExists = await mFileSystem.FileExistsAsync(metadataPath).ConfigureAwait(false);
            if (!FileExists) return null;
            var bytes = await mFileSystem.ReadFileBytesAsync(metadataPath).ConfigureAwait(false);
            return JSON.DeserializeFromBytes<ImageMetadata>(bytes);
        }

        public async Task<ImageFileContentLinks> UploadAsync(IBaseItem item, IItemPreview preview, BitmapSource thumbnail, BitmapSource fullSizeImage, ImageMetadata imageMetadata)
        {
            var previewDirectoryPath = GetPreviewDirectoryPath(item, preview);

            // The image files are written without an extension.
            var thumbnailFilePath = previewDirectoryPath.GetFilePath("thumbnail");
            await mFileSystem.WriteDataToFileAsync(thumbnailFilePath, thumbnail.GetImageData()).ConfigureAwait(false);

            var fullSizeImageFilePath = previewDirectoryPath.GetFilePath("fullsize");
            await mFileSystem.WriteDataToFileAsync(fullSizeImageFilePath, fullSizeImage.GetImageData()).ConfigureAwait(false);

            var metadataFilePath = previewDirectoryPath.GetFilePath("metadata.json");
            await mFileSystem.WriteDataToFileAsync(metadataFilePath, JSON.SerializeToBytes(imageMetadata)).ConfigureAwait(false);

            // These links are local file system paths, not web URLs.
            return new ImageFileContentLinks(thumbnailFilePath.FullPath, fullSizeImageFilePath.FullPath);
        }

        private DirectoryPath GetPreviewDirectoryPath(IBaseItem item, IItemPreview itemPreview)
        {
            // The layout is <item GUID>/<custom preview GUID>, or <item GUID>/Native for any
            // preview that is not ICustomImagePreview. All non-custom previews of one item
            // therefore share a folder and overwrite each other's files.
            return mPreviewsStorageDirectory.GetChildDirectoryPath(new[]
                        {
                            item.Guid.ToString(),
                            itemPreview is ICustomImagePreview? ((ICustomImagePreview)itemPreview).Guid.ToString() : "Native"
                        });
        }

		private readonly IFileSystem mFileSystem;
		private readonly DirectoryPath mPreviewsStorageDirectory;
	}
}
