/*
 * Adds convenience calls on IImagePreviewsGenerator: two format-support checks and overloads that
 * produce a full-size preview with fewer arguments. Each overload fills the missing options with
 * ImageGenerationOptions.None and the missing token with CancellationToken.None, then forwards to
 * the generator's own file-path or stream method. The byte-array overload turns the data into a
 * stream through OnAsStreamAsync and then takes the two-argument stream path, so it ends on the
 * same generator method.
 */
using Connecter.IO;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public static class IImagePreviewsGeneratorExtensions
    {
        public static bool IsImageFormatSupported(this IImagePreviewsGenerator previewsGenerator, string extension)
        {
            // Matches through each format's Equals(string), while the FileExtension overload below
            // uses the == operator, so matching rules such as case follow those implementations.
            return previewsGenerator.SupportedImageFormats.Any(e => e.Equals(extension));
        }

        public static bool IsImageFormatSupported(this IImagePreviewsGenerator previewsGenerator, FileExtension extension)
        {
            return previewsGenerator.SupportedImageFormats.Any(e => e == extension);
        }

        public static Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(this IImagePreviewsGenerator previewsGenerator, Connecter.IO.FilePath filePath, ImageGenerationOptions options)
        {
            return previewsGenerator.GenerateImageFullSizePreviewAsync(filePath, options, CancellationToken.None);
        }

        public static Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(this IImagePreviewsGenerator previewsGenerator, byte[] data, FileExtension format)
        {
            // The lambda receives a stream from OnAsStreamAsync and hands it to the two-argument
            // stream overload, so options and cancellation fall back to None.
            return data.OnAsStreamAsync(stream => previewsGenerator.GenerateImageFullSizePreviewAsync(stream, format));
        }

        public static Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(this IImagePreviewsGenerator previewsGenerator, System.IO.Stream stream, FileExtension format)
        {
            return previewsGenerator.GenerateImageFullSizePreviewAsync(stream, format, ImageGenerationOptions.None, CancellationToken.None);
        }

        public static Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(this IImagePreviewsGenerator previewsGenerator, System.IO.Stream stream, FileExtension format, CancellationToken cancellation)
        {
            return previewsGenerator.GenerateImageFullSizePreviewAsync(stream, format, ImageGenerationOptions.None, cancellation);
        }

        public static Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(this IImagePreviewsGenerator previewsGenerator, Connecter.IO.FilePath filePath)
        {
            return previewsGenerator.GenerateImageFullSizePreviewAsync(filePath, ImageGenerationOptions.None, CancellationToken.None);
        }

        public static Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(this IImagePreviewsGenerator previewsGenerator, Connecter.IO.FilePath filePath, CancellationToken cancellation)
        {
            return previewsGenerator.GenerateImageFullSizePreviewAsync(filePath, ImageGenerationOptions.None, cancellation);
        }
    }
}
