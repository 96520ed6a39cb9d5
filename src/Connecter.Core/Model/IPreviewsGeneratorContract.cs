/*
 * Implements IPreviewsGenerator with inert bodies. Format queries return null or false, and each
 * generation method returns a null Task instead of producing a thumbnail or full-size preview.
 * Because the class is abstract and internal, it can only be used through derived types within its
 * assembly.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio;

namespace Connecter.Model
{
    internal abstract class IPreviewsGeneratorContract : IPreviewsGenerator
    {
        public IReadOnlyList<FileExtension> SupportedImageFormats
        {
            get { return null; }
        }

        public event SingleValueArgsEventHandler<IEnumerable<FileExtension>> PreviewsGenerationChanged;

        /// <summary>
        /// Reports that no extension supports additional previews.
        /// </summary>
        public bool CanGenerateAdditionalPreviewsForExtension(FileExtension extension)
        {
            return false;
        }

        /// <summary>
        /// Generates nothing for the path and returns a null Task.
        /// </summary>
        public Task<GenerateAdditionalPreviewsResult> GenerateAdditionalPreviewsAsync(FilePath filePath)
        {
            return null;
        }

        public Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(FilePath filePath, ImageGenerationOptions options,
            CancellationToken cancellation)
        {
            return null;
        }

        public Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(Stream stream, FileExtension format,
            ImageGenerationOptions options, CancellationToken cancellation)
        {
            return null;
        }

        public Task<GeneratePreviewResult> GenerateImageFullSizePreviewAsync(FilePath filePath,
            ImageGenerationOptions options, CancellationToken cancellation)
        {
            return null;
        }

        /// <summary>
        /// Default parameter values here apply only when the method is called through this class's
        /// type; calls through the IPreviewsGenerator interface use the defaults declared on the
        /// interface.
        /// </summary>
        public Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(Stream stream, FileExtension format,
            CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
        {
            return null;
        }

        public Task<ThumbnailData> GenerateImageThumbnailPreviewAsync(FilePath filePath, CancellationToken cancellation,
            ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
        {
            return null;
        }

        /// <summary>
        /// Unlike the flags-based overloads, this one takes an optional ThumbnailGenerationOptions
        /// object that may be null.
        /// </summary>
        public Task<ThumbnailData> GenerateThumbnailPreviewForAsync(FilePath filePath, CancellationToken cancellation,
            ThumbnailGenerationOptions options = null)
        {
            return null;
        }

        public Task<ThumbnailData> GenerateThumbnailPreviewForAsync(ArchiveEntryPath archiveEntryPath,
            CancellationToken cancellation, ThumbnailGenerationFlags flags = ThumbnailGenerationFlags.Quality)
        {
            return null;
        }

        /// <summary>
        /// Takes options and a token but returns a null Task without reading the archive entry.
        /// </summary>
        public Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(ArchiveEntryPath archiveEntryPath,
            ImageGenerationOptions options, CancellationToken cancellation)
        {
            return null;
        }

        /// <summary>
        /// The two ArchiveEntryPath thumbnail overloads differ only in taking flags or an options
        /// object, and both return a null Task here.
        /// </summary>
        public Task<ThumbnailData> GenerateThumbnailPreviewForAsync(ArchiveEntryPath archiveEntryPath,
            CancellationToken cancellation, ThumbnailGenerationOptions options = null)
        {
            return null;
        }
    }
}
