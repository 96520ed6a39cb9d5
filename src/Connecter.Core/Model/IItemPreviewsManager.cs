/*
 * Manages an item's previews: the native preview read from the item's file, and custom image
 * previews that are added, deleted or reordered per item. Loads, reads and image fetches take
 * cancellation tokens; custom preview edits take none. Policy and storage type are resolved per
 * preview.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public interface IItemPreviewsManager : IPreviewsManager
    {
        IReadOnlyList<FileExtension> SupportedImageFormats { get; }

        ImageStorageType GetStorageTypeForPreview(IImagePreview preview);

        bool IsImageFormatSupported(FileExtension extension);
        ImagePreviewPolicy GetPolicy(IImagePreview preview);
        /// <summary>
        /// Custom previews can be fetched by Guid alone, without their owning item.
        /// </summary>
        Task<ICustomImagePreview> GetCustomPreviewByGuidAsync(System.Guid guid, CancellationToken cancellation);

        Task<LoadItemPreviewsResult> LoadItemPreviewsAsync(IBaseItem item, NativePreviewLoadOptions options, CancellationToken cancellation);
        /// <summary>
        /// UnsupportedFullSizeResolutionStrategy is passed to every call here that may produce a
        /// full-size image.
        /// </summary>
        Task<ReadNativePreviewResult> ReadNativePreviewAsync(IBaseItem item, UnsupportedFullSizeResolutionStrategy resolutionStrategy, CancellationToken cancellation);
        Task<ReadMetadataFromFileResult<ImageResult>> InitializeNativePreviewAsync(IBaseItem item, CancellationToken cancellationToken);

        /// <summary>
        /// position defaults to Last; storageMode and hidePreviewsOptions travel with the image
        /// files being added.
        /// </summary>
        Task<AddImagePreviewsResult> AddCustomImagePreviewsAsync(IBaseItem item, IEnumerable<FilePath> imageFilePaths, ImageStorageMode storageMode,
            HidePreviewsOptions hidePreviewsOptions, CustomPreviewInsertPosition position = CustomPreviewInsertPosition.Last);

        Task DeleteAllCustomImagePreviewsAsync(IBaseItem item);
        Task DeleteCustomImagePreviewsAsync(IBaseItem item, IEnumerable<IImagePreview> previews);
        /// <summary>
        /// newPosition is an integer position among the item's previews.
        /// </summary>
        Task ChangeCustomPreviewPositionAsync(IBaseItem item, IImagePreview preview, int newPosition);

        Task<GetPreviewImagesResult> GetPreviewImagesAsync(IImagePreview item, UnsupportedFullSizeResolutionStrategy resolutionStrategy, CancellationToken cancellation);
        Task<BitmapSource> GetMainPreviewThumbnailAsync(IBaseItem item, CancellationToken cancellation);
        Task<BitmapSource> GetMainPreviewFullSizeAsync(IBaseItem item, UnsupportedFullSizeResolutionStrategy resolutionStrategy, ImageGenerationOptions imageGenerationOptions, CancellationToken cancellation);
    }
}
