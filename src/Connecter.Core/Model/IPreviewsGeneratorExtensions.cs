/*
 * Adds shorthand overloads to IPreviewsGenerator for thumbnail and full-size generation from a
 * file or an archive entry. They fill in CancellationToken.None, ImageGenerationOptions.None, or
 * options built from bare flags. The last overload adds a fallback: when the generator reports
 * that a full-size preview is not supported, it can substitute a thumbnail.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model
{
    public static class IPreviewsGeneratorExtensions
    {
        public static Task<ThumbnailData> GenerateThumbnailPreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath)
        {
            // Passes no options argument, so the generator's own default for options applies.
            return previewsGenerator.GenerateThumbnailPreviewForAsync(filePath, CancellationToken.None);
        }

        public static Task<ThumbnailData> GenerateThumbnailPreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath, ThumbnailGenerationOptions options)
        {
            return previewsGenerator.GenerateThumbnailPreviewForAsync(filePath, CancellationToken.None, options);
        }

        public static Task<ThumbnailData> GenerateThumbnailPreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath, CancellationToken cancellation, ThumbnailGenerationFlags flags)
        {
            // Wraps the flags with ThumbnailGenerationOptions.WithFlagsOnly and calls the
            // options-taking overload.
            return previewsGenerator.GenerateThumbnailPreviewForAsync(filePath, cancellation,
                options: ThumbnailGenerationOptions.WithFlagsOnly(flags));
        }

        public static Task<ThumbnailData> GenerateThumbnailPreviewForAsync(this IPreviewsGenerator previewsGenerator,
            ArchiveEntryPath archiveEntryPath, ThumbnailGenerationOptions options)
        {
            return previewsGenerator.GenerateThumbnailPreviewForAsync(archiveEntryPath, CancellationToken.None, options);
        }

        public static Task<ThumbnailData> GenerateThumbnailPreviewForAsync(this IPreviewsGenerator previewsGenerator,
            ArchiveEntryPath archiveEntryPath, CancellationToken cancellation, ThumbnailGenerationFlags flags)
        {
            // The options: name and the ThumbnailGenerationOptions type select the options-taking
            // archive overload rather than the generator's flags overload.
            return previewsGenerator.GenerateThumbnailPreviewForAsync(archiveEntryPath, cancellation,
                options: ThumbnailGenerationOptions.WithFlagsOnly(flags));
        }

        public static Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath)
        {
            return previewsGenerator.GenerateFullSizePreviewForAsync(filePath, ImageGenerationOptions.None, CancellationToken.None);
        }

        public static Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath, ImageGenerationOptions options)
        {
            return previewsGenerator.GenerateFullSizePreviewForAsync(filePath, options, CancellationToken.None);
        }

        public static Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath, CancellationToken cancellation)
        {
            return previewsGenerator.GenerateFullSizePreviewForAsync(filePath, ImageGenerationOptions.None, cancellation);
        }

        public static Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(this IPreviewsGenerator previewsGenerator,
            ArchiveEntryPath archiveEntryPath, CancellationToken cancellation)
        {
            return previewsGenerator.GenerateFullSizePreviewForAsync(archiveEntryPath, ImageGenerationOptions.None, cancellation);
        }

        public static Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath, UnsupportedFullSizeResolutionStrategy fullSizeResolutionStrategy)
        {
            // Delegates to the fallback-aware overload below with no cancellation.
            return GenerateFullSizePreviewForAsync(previewsGenerator, filePath, fullSizeResolutionStrategy, 
                CancellationToken.None);
        }

        public static async Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(this IPreviewsGenerator previewsGenerator,
            FilePath filePath, UnsupportedFullSizeResolutionStrategy fullSizeResolutionStrategy, CancellationToken cancellation)
        {
            // This call binds to the FilePath-and-token extension above, so generation runs with
            // ImageGenerationOptions.None.
            var result = await previewsGenerator.GenerateFullSizePreviewForAsync(filePath, cancellation).ConfigureAwait(false);

            // The fallback runs only when the status is PreviewSizeNotSupported and the strategy
            // is ProvideThumbnailInstead; any other status or strategy returns the first result
            // unchanged, failures included.
            if (result.Status == ImageGenerationStatus.PreviewSizeNotSupported &&
                fullSizeResolutionStrategy == UnsupportedFullSizeResolutionStrategy.ProvideThumbnailInstead)
            {
                // The thumbnail is generated for the same file and token, without passing options
                // or flags.
                var thumbnailData =
                    await previewsGenerator.GenerateThumbnailPreviewForAsync(filePath, cancellation).ConfigureAwait(false);

                // Example: the full-size attempt returns PreviewSizeNotSupported and the strategy
                // is ProvideThumbnailInstead. If the thumbnail has an image, the caller gets a
                // successful result holding the thumbnail bitmap. If it has none, the result
                // becomes a failure with ImageNotReadable, which replaces the original status.
                if (thumbnailData.HasImage)
                {
                    result = GeneratePreviewResult.Successful(thumbnailData.Bitmap);
                }
                else
                {
                    result = GeneratePreviewResult.Failed(ImageGenerationStatus.ImageNotReadable);
                }
            }

            return result;
        }
    }
}
