/*
 * Resolves where a custom image preview's file lives and reads it through a previews generator or
 * the file system. A preview with no local file name points straight at its linked file. Otherwise
 * the file is named by LocalFileNameEnc inside the configured full-size previews directory.
 * GetStorageLocation feeds thumbnail generation, full-size image generation and MD5 hashing.
 */
namespace Connecter.DataAccess.Items
{
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Media.Imaging;
    using Connecter.Cryptography;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using sybelio;
    using sybelio.IO;

    public class InFolderItemPreviewImagesDataProvider
        : IItemPreviewImagesDataProvider
    {
        private readonly IFileSystem mFileSystem;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly DirectoryPath mFullSizePreviewsDirectory;

        public InFolderItemPreviewImagesDataProvider(
            IFileSystem fileSystem,
            IPreviewsGenerator previewsGenerator,
            DirectoryPath fullSizePreviewsDirectory)
        {
            this.mFileSystem = fileSystem;
            this.mPreviewsGenerator = previewsGenerator;
            this.mFullSizePreviewsDirectory = fullSizePreviewsDirectory;
        }

        public ImageStorageType GetStorageType(ICustomImagePreview preview)
        {
            // A null or empty local file name means the image is linked from the file system; a
            // set name means it is stored in the workspace.
            if (StringUtil.IsNullOrEmpty(preview.LocalFileNameEnc))
            {
                return ImageStorageType.LinkedFromFS;
            }
            else
            {
                return ImageStorageType.StoredInWorkspace;
            }
        }

        /// <summary>
        /// Applies the same test as GetStorageType, so the storage type and the returned path
        /// always agree.
        /// </summary>
        public string GetStorageLocation(ICustomImagePreview preview)
        {
            if (StringUtil.IsNullOrEmpty(preview.LocalFileNameEnc))
            {
                return preview.FilePath.FullPath;
            }
            else
            {
                return Path.Combine(this.mFullSizePreviewsDirectory.FullPath, preview.LocalFileNameEnc);
            }
        }

        public Task<BitmapSource> GetThumbnailAsync(ICustomImagePreview preview, CancellationToken cancellation)
        {
            // Thumbnail generation starts on the thread pool and asks for quality thumbnails; the
            // token is passed through to the generator.
            return Task.Run(async () =>
            {
                ThumbnailData td = await this.mPreviewsGenerator
                    .GenerateThumbnailPreviewForAsync(
                        this.GetStorageLocation(preview).ToFilePath(),
                        cancellation,
                        ThumbnailGenerationFlags.Quality);

                return td.Bitmap;
            });
        }

        public async Task<BitmapSource> GetFullSizeImageAsync(
            ICustomImagePreview preview,
            ImageGenerationOptions imageGenerationOptions,
            CancellationToken cancellation)
        {
            // ConfigureAwait(false) lets the continuation that reads the bitmap run without
            // returning to the caller's captured context.
            GeneratePreviewResult generatedPreview = await this.mPreviewsGenerator
                .GenerateFullSizePreviewForAsync(
                    this.GetStorageLocation(preview).ToFilePath(),
                    imageGenerationOptions,
                    cancellation)
                .ConfigureAwait(continueOnCapturedContext: false);

            return generatedPreview.Bitmap;
        }

        /// <summary>Gets the storage locations of the item's stored images, generates their hash codes, and returns the resulting enumeration.</summary>
        public Task<IEnumerable<MD5Hash>> GetStoredImagesHashesForItemAsync(IBaseItem item)
        {
            // Only CustomImagePreview instances are hashed. ToArray forces the file reads inside
            // the background task instead of when the caller enumerates the result.
            return Task.Run<IEnumerable<MD5Hash>>(() =>
            {
                IEnumerable<string> customImagesFilePaths = item.GetImagePreviews()
                    .OfType<CustomImagePreview>()
                    .Select(p => this.GetStorageLocation(p));

                return customImagesFilePaths
                    .Select(p =>
                        HashGenerators.MD5.GenerateFileHash(this.mFileSystem, p))
                    .ToArray();
            });
        }
    }
}
