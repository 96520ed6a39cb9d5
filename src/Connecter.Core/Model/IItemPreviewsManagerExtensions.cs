/*
 * Adds convenience overloads to IItemPreviewsManager that fill in defaults and forward to the
 * manager's full methods. The defaults are CancellationToken.None, ImageGenerationOptions.None,
 * link-only storage and insertion at the end. GetMainPreviewThumbnailAsync can first load the
 * item's previews before it asks for the thumbnail.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.IO;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model
{
    public static class IItemPreviewsManagerExtensions
    {
        public static Task<LoadItemPreviewsResult> LoadItemPreviewsAsync(this IItemPreviewsManager manager,
            IBaseItem item, NativePreviewLoadOptions options)
        {
            return manager.LoadItemPreviewsAsync(item, options, CancellationToken.None);
        }

        public static async Task<BitmapSource> GetMainPreviewThumbnailAsync(this IItemPreviewsManager manager,
            IBaseItem item, GetItemPreviewImageOptions options, CancellationToken cancellation)
        {
            // With LoadPreviewsIfNotLoaded, the previews are loaded with
            // NativePreviewLoadOptions.Initialize and that load finishes before the thumbnail is
            // requested; any other option goes straight to the read. The load result is discarded.
            if (options == GetItemPreviewImageOptions.LoadPreviewsIfNotLoaded)
            {
                // ConfigureAwait(false) lets the continuation run off the caller's synchronization
                // context.
                await manager.LoadItemPreviewsAsync(item, NativePreviewLoadOptions.Initialize, cancellation).ConfigureAwait(false);
            }

            return await manager.GetMainPreviewThumbnailAsync(item, cancellation).ConfigureAwait(false);
        }

        public static Task<BitmapSource> GetMainPreviewFullSizeAsync(this IItemPreviewsManager manager,
            IBaseItem item, UnsupportedFullSizeResolutionStrategy resolutionStrategy, CancellationToken cancellation)
        {
            // Fills in ImageGenerationOptions.None, so no extra generation options reach the
            // manager.
            return manager.GetMainPreviewFullSizeAsync(item, resolutionStrategy, ImageGenerationOptions.None, cancellation);
        }

        public static Task<AddImagePreviewsResult> AddCustomImagePreviewAsync(this IItemPreviewsManager manager,
            IBaseItem item, FilePath imageFilePath, HidePreviewsOptions hidePreviewsOptions)
        {
            // Wraps the single path in a one-element array and defers to the multi-path overload
            // below.
            return AddCustomImagePreviewsAsync(manager, item, new[] { imageFilePath }, hidePreviewsOptions);
        }

        public static Task<AddImagePreviewsResult> AddCustomImagePreviewsAsync(this IItemPreviewsManager manager,
            IBaseItem item, IEnumerable<FilePath> imageFilePaths, HidePreviewsOptions hidePreviewsOptions)
        {
            // Always stores links only and appends at the end; call the manager's own method for
            // other storage modes or positions.
            return manager.AddCustomImagePreviewsAsync(item, imageFilePaths, ImageStorageMode.LinkOnly, hidePreviewsOptions,
                CustomPreviewInsertPosition.Last);
        }

        public static Task<AddImagePreviewsResult> AddCustomImagePreviewsAsync(this IItemPreviewsManager manager,
            IBaseItem item, IEnumerable<FilePath> imageFilePaths, ImageStorageMode storageMode, bool hidePreviews,
            CustomPreviewInsertPosition position = CustomPreviewInsertPosition.Last)
        {
            // Maps the bool onto HidePreviewsOptions: true gives Hide and false gives DoNotHide.
            return manager.AddCustomImagePreviewsAsync(item, imageFilePaths, storageMode,
                hidePreviews ? HidePreviewsOptions.Hide : HidePreviewsOptions.DoNotHide, position);
        }
    }
}
