/*
 * Declares a generator that produces thumbnails and full-size previews asynchronously, for a file
 * path or an entry inside an archive. It also produces additional previews for the extensions it
 * reports as supported. Each preview kind has one overload for plain files and one for archive
 * entries.
 */
using Connecter.IO;
using sybelio;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Connecter.Model
{
    public interface IPreviewsGenerator : IImagePreviewsGenerator
    {
        event SingleValueArgsEventHandler<IEnumerable<FileExtension>> PreviewsGenerationChanged;

        /// <summary>
        /// Pairs with GenerateAdditionalPreviewsAsync, which takes only a path and no cancellation
        /// token.
        /// </summary>
        bool CanGenerateAdditionalPreviewsForExtension(FileExtension extension);

        Task<GenerateAdditionalPreviewsResult> GenerateAdditionalPreviewsAsync(FilePath filePath);

        /// <summary>
        /// options is optional and defaults to null in both thumbnail overloads.
        /// </summary>
        Task<ThumbnailData> GenerateThumbnailPreviewForAsync(FilePath filePath, System.Threading.CancellationToken cancellation, ThumbnailGenerationOptions options = null);
        Task<ThumbnailData> GenerateThumbnailPreviewForAsync(ArchiveEntryPath archiveEntryPath, System.Threading.CancellationToken cancellation, ThumbnailGenerationOptions options = null);

        Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(FilePath filePath, ImageGenerationOptions options, System.Threading.CancellationToken cancellation);
        Task<GeneratePreviewResult> GenerateFullSizePreviewForAsync(ArchiveEntryPath archiveEntryPath, ImageGenerationOptions options, System.Threading.CancellationToken cancellation);
    }
}
