/*
 * Gives IItemPreviewsManager a concrete but inert implementation in which each property and method
 * returns null, false or the default value of its return type and uses none of its arguments.
 * Because the class is abstract and internal, it cannot be instantiated directly and is not
 * visible outside its assembly. Task-returning members hand back a null reference rather than a
 * Task object.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    /// <summary>
    /// Each member below has a body, so a derived class compiles without overriding anything.
    /// </summary>
    internal abstract class IItemPreviewsManagerContract : IItemPreviewsManager
    {
        public IReadOnlyList<FileExtension> SupportedImageFormats
        {
            // Returns no list at all, not an empty list.
            get { return null; }
        }

        public ImageStorageType GetStorageTypeForPreview(IImagePreview preview)
        {
            // Yields default(ImageStorageType) whatever preview is passed, null included.
            return default(ImageStorageType);
        }
        
        public bool IsImageFormatSupported(FileExtension fileExt)
        {
            // Treats every extension as unsupported.
            return false;
        }

        public ImagePreviewPolicy GetPolicy(IImagePreview preview)
        {
            return null;
        }

        public Task<ReadNativePreviewResult> ReadNativePreviewAsync(IBaseItem item,
            UnsupportedFullSizeResolutionStrategy sullSizePreviewResolutionStrategy, CancellationToken cancellation)
        {
            // Reads nothing and returns a null Task, whatever the item or strategy.
            return null;
        }

        public Task<LoadItemPreviewsResult> LoadItemPreviewsAsync(IBaseItem item, NativePreviewLoadOptions options,
            CancellationToken cancellation)
        {
            return null;
        }

        public Task<ReadMetadataFromFileResult<ImageResult>> InitializeNativePreviewAsync(IBaseItem item,
            CancellationToken cancellationToken)
        {
            return null;
        }

        public Task<AddImagePreviewsResult> AddCustomImagePreviewsAsync(IBaseItem entity, IEnumerable<FilePath> imagePaths,
            ImageStorageMode storageMode, HidePreviewsOptions hidePreviewsOptions, CustomPreviewInsertPosition position)
        {
            return null;
        }

        public Task DeleteAllCustomImagePreviewsAsync(IBaseItem entity)
        {
            // Deletes nothing, and the returned Task reference is null.
            return null;
        }

        public Task DeleteCustomImagePreviewsAsync(IBaseItem entity, IEnumerable<IImagePreview> previews)
        {
            return null;
        }

        public Task ChangeCustomPreviewPositionAsync(IBaseItem item, IImagePreview preview, int newPosition)
        {
            return null;
        }

        /// <summary>
        /// Produces no thumbnail; the token is ignored and the Task reference is null.
        /// </summary>
        public Task<BitmapSource> GetMainPreviewThumbnailAsync(IBaseItem item, CancellationToken ct)
        {
            return null;
        }

        public Task<BitmapSource> GetMainPreviewFullSizeAsync(IBaseItem item,
            UnsupportedFullSizeResolutionStrategy resolutionStrategy, ImageGenerationOptions imageGenerationOptions,
            CancellationToken ct)
        {
            return null;
        }

        public Task<GetPreviewImagesResult> GetPreviewImagesAsync(IImagePreview preview,
            UnsupportedFullSizeResolutionStrategy resolutionStrategy, CancellationToken ct)
        {
            return null;
        }

        public Task<ImageResult> GetPreviewThumbnailAsync(IImagePreview preview, CancellationToken ct)
        {
            return null;
        }

        public Task<GetPreviewImageResult> GetPreviewFullSizeAsync(IImagePreview preview,
            UnsupportedFullSizeResolutionStrategy resolutionStrategy, ImageGenerationOptions imageGenerationOptions,
            CancellationToken ct)
        {
            return null;
        }

        public Task<ICustomImagePreview> GetCustomPreviewByGuidAsync(Guid guid, CancellationToken cancellation)
        {
            // Looks nothing up: any Guid yields a null Task.
            return null;
        }
    }
}
