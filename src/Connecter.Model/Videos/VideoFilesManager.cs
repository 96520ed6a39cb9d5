/*
 * Tells whether a file extension is a video by asking the item type system, and extracts file
 * metadata from a path or a stream. Both overloads delegate extraction to a provider built on the
 * file content service. The path overload first checks that the content is on disk and returns
 * ContentNotAvailable if it is not. The stream overload turns failures into a failed result with
 * empty metadata, but lets cancellation propagate.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;

namespace Connecter.Model.Videos
{
    [Export(typeof(IVideoFilesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class VideoFilesManager : IVideoFilesManager
    {
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IO.IFileContentService mFileContentService;
        private readonly MetadataExtratorProvider mMetadataExtratorProvider;

        [ImportingConstructor]
        public VideoFilesManager(IO.IFileContentService fileContentService, IItemTypeSystem itemTypeSystem)
        {
            this.mItemTypeSystem = itemTypeSystem;
            this.mFileContentService = fileContentService;
            // The provider is built here rather than imported, and it reuses the same file content
            // service as the availability check.
            this.mMetadataExtratorProvider = new MetadataExtratorProvider(fileContentService);
        }

        public bool IsVideo(IO.FileExtension extension)
        {
            return this.mItemTypeSystem.IsVideo(extension);
        }

        public async Task<GetFileMetadataResult> GetMetadataAsync(IO.FilePath filePath, CancellationToken cancellation)
        {
            bool fileContentAvailable = await this.mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false);
            // When the content is not local, no extraction is attempted. Exceptions thrown during
            // extraction in this overload reach the caller unwrapped.
            if (!fileContentAvailable)
            {
                return GetFileMetadataResult.ContentNotAvailable;
            }

            IEnumerable<FileMetadata> result = await this.mMetadataExtratorProvider.GetMetadataAsync(filePath, cancellation).ConfigureAwait(false);
            return GetFileMetadataResult.Successful(result);
        }
        public async Task<ActionResult<IEnumerable<FileMetadata>>> GetMetadataAsync(System.IO.Stream stream, CancellationToken cancellation)
        {
            // Catch order matters: OperationCanceledException is rethrown before the general catch
            // can wrap it, so cancellation still ends the caller's await.
            try
            {
                IEnumerable<FileMetadata> result = await this.mMetadataExtratorProvider.GetMetadataAsync(stream, cancellation).ConfigureAwait(false);
                return Connecter.ActionResult.Successful(result);
            }
            catch (OperationCanceledException) { throw; }
            catch (Exception ex)
            {
                // Any other exception yields a failed result carrying the exception and an empty
                // sequence, so callers never receive null metadata from this path.
                return Connecter.ActionResult.Failed(ex, Enumerable.Empty<FileMetadata>());
            }
        }
    }
}
