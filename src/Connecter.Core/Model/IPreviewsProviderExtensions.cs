/*
 * Convenience overloads over IPreviewsProvider that fill in defaults and forward to the provider's
 * own methods: `CancellationToken.None`, `ImageGenerationOptions.None` and the Quality flag.
 * Byte-array overloads wrap the data in a memory stream and call the provider's stream overload.
 * Several overloads chain: (data, format) goes to (data, format, cancellation), which wraps the
 * bytes and calls the provider. Every byte-array path awaits inside its `using` block, so the
 * stream stays open until the provider's task completes. `ConfigureAwait(false)` keeps the
 * continuation off the caller's synchronization context.
 */
using Connecter.IO;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public static class IPreviewsProviderExtensions
    {
        /// <summary>
        /// Compares each supported format to the string through the element's Equals and stops at
        /// the first match; an empty format list gives false.
        /// </summary>
        public static bool IsImageFormatSupported(this IPreviewsProvider previewsGenerator, string extension)
        {
            return previewsGenerator.SupportedImageFormats.Any(e => e.Equals(extension));
        }

        /// <summary>
        /// Uses the == operator between format values rather than a string comparison.
        /// </summary>
        public static bool IsImageFormatSupported(this IPreviewsProvider previewsGenerator, FileExtension extension)
        {
            return previewsGenerator.SupportedImageFormats.Any(e => e == extension);
        }

        /// <summary>
        /// The returned task cannot be cancelled, because it passes CancellationToken.None.
        /// </summary>
        public static Task<ImageResult> GetThumbnailAsync(
            this IPreviewsProvider provider,            
            FilePath filePath,
            ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
        {
            return provider.GetThumbnailAsync(filePath, CancellationToken.None, flags);
        }

        /// <summary>
        /// Awaiting before the `using` block ends matters: returning the provider's task directly
        /// would dispose the stream while the provider may still be reading it.
        /// </summary>
        public static async Task<ThumbnailData> GetThumbnailAsync(
            this IPreviewsProvider provider,
            byte[] data,
            FileExtension format,
            CancellationToken cancellation,
            ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
        {
            using (var stream = data.ToMemoryStream())
            {
                return await provider.GetThumbnailAsync(stream, format, cancellation, flags).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Uses no cancellation and default generation options.
        /// </summary>
        public static Task<GeneratePreviewResult> GetFullSizeImageAsync(
            this IPreviewsProvider provider, 
            FilePath filePath)
        {
            return provider.GetFullSizeImageAsync(filePath, ImageGenerationOptions.None, CancellationToken.None);
        }

        public static Task<GeneratePreviewResult> GetFullSizeImageAsync(
            this IPreviewsProvider provider,
            FilePath filePath,
            CancellationToken cancellation)
        {
            return provider.GetFullSizeImageAsync(filePath, ImageGenerationOptions.None, cancellation);
        }

        /// <summary>
        /// The stream is not disposed here; it stays owned by the caller.
        /// </summary>
        public static Task<GeneratePreviewResult> GetFullSizeImageAsync(
            this IPreviewsProvider provider,
            Stream stream,
            FileExtension format,
            CancellationToken cancellation)
        {
            return provider.GetFullSizeImageAsync(stream, format, ImageGenerationOptions.None, cancellation);
        }

        /// <summary>
        /// Forwards to the cancellable byte-array overload below with CancellationToken.None.
        /// </summary>
        public static Task<GeneratePreviewResult> GetFullSizeImageAsync(
            this IPreviewsProvider provider,
            byte[] data,
            FileExtension format)
        {
            return provider.GetFullSizeImageAsync(data, format, CancellationToken.None);
        }

        /// <summary>
        /// The stream is created and disposed here and is awaited before disposal, like the
        /// thumbnail overload.
        /// </summary>
        public static async Task<GeneratePreviewResult> GetFullSizeImageAsync(
            this IPreviewsProvider provider,
            byte[] data,
            FileExtension format,
            CancellationToken cancellation)
        {
            using (var stream = data.ToMemoryStream())
            {
                return await provider.GetFullSizeImageAsync(stream, format, ImageGenerationOptions.None, cancellation).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Unpacks the data and format and goes through the byte-array path, so the bytes are
        /// wrapped in a stream owned by that call.
        /// </summary>
        public static Task<GeneratePreviewResult> GetFullSizeImageAsync(
            this IPreviewsProvider provider,
            PreviewSourceImageData imageData,
            CancellationToken cancellation)
        {
            return provider.GetFullSizeImageAsync(imageData.Data, imageData.Format, cancellation);
        }

        /// <summary>
        /// Same as the overload above but passes the caller's options instead of None.
        /// </summary>
        public static async Task<GeneratePreviewResult> GetFullSizeImageAsync(
            this IPreviewsProvider provider,
            byte[] data,
            FileExtension format,
            ImageGenerationOptions options,
            CancellationToken cancellation)
        {
            using (var stream = data.ToMemoryStream())
            {
                return await provider.GetFullSizeImageAsync(stream, format, options, cancellation).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Applies default options for an archive entry source.
        /// </summary>
        public static Task<GeneratePreviewResult> GetFullSizeImageAsync(
           this IPreviewsProvider provider,
           ArchiveEntryPath archiveEntryPath,
           CancellationToken cancellation)
        {
            return provider.GetFullSizeImageAsync(archiveEntryPath, ImageGenerationOptions.None, cancellation);
        }
    }
}
