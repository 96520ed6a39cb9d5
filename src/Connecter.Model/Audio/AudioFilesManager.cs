/*
 * Answers audio questions about files: whether an extension counts as audio (from the item type
 * system), whether metadata can be extracted for it, and what metadata a file path or stream
 * yields. All metadata work goes through one MetadataExtratorProvider, which the constructor
 * builds from the injected file content service. The path overload checks first that the content
 * is on disk. The stream overload turns extraction errors into a failed result. The MEF export is
 * marked Shared, so importers within a container get one instance.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;

namespace Connecter.Model.Audio
{
    [Export(typeof(IAudioFilesManager)), PartCreationPolicy(CreationPolicy.Shared)]
    internal class AudioFilesManager : IAudioFilesManager
    {
        [ImportingConstructor]
        public AudioFilesManager(IFileContentService fileContentService, IItemTypeSystem itemTypeSystem)
        {
            this.mItemTypeSystem = itemTypeSystem;
            this.mFileContentService = fileContentService;
            // The provider is built here rather than imported, and it shares the injected content
            // service.
            this.mMetadataExtratorProvider = new MetadataExtratorProvider(fileContentService);
        }

        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IFileContentService mFileContentService;
        private readonly MetadataExtratorProvider mMetadataExtratorProvider;

        public bool IsAudio(FileExtension extension)
        {
            return this.mItemTypeSystem.IsAudio(extension);
        }

        public bool CanGetMetadata(FileExtension extension)
        {
            return this.mMetadataExtratorProvider.CanGetMetadata(extension);
        }

        public async Task<GetFileMetadataResult> GetMetadataAsync(FilePath filePath, CancellationToken cancellation)
        {
            bool isContentAvailable = await this.mFileContentService
                .IsContentAvailableOnDiskAsync(filePath, cancellation)
                .ConfigureAwait(false);

            // Returns before touching the provider, so nothing reads a file whose content is not
            // on disk. Extraction exceptions in this overload reach the caller unwrapped.
            if (!isContentAvailable)
                return GetFileMetadataResult.ContentNotAvailable;

            var metadata = await this.mMetadataExtratorProvider
                .GetMetadataAsync(filePath, cancellation)
                .ConfigureAwait(false);

            return GetFileMetadataResult.Successful(metadata);
        }

        public async Task<ActionResult<IEnumerable<FileMetadata>>> GetMetadataAsync(Stream stream, CancellationToken cancellation)
        {
            try
            {
                var metadata = await this.mMetadataExtratorProvider
                    .GetMetadataAsync(stream, cancellation)
                    .ConfigureAwait(false);

                return ActionResult.Successful(metadata);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown so callers see it as cancellation, not as a failed
                // result.
                throw;
            }
            catch (Exception ex)
            {
                // Any other exception becomes a failed result that carries an empty sequence, so
                // callers still get a non-null collection.
                return ActionResult.Failed(ex, Enumerable.Empty<FileMetadata>());
            }
        }
    }
}
