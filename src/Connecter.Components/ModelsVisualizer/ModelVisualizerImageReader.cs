/*
 * A MEF-exported preview reader that produces thumbnails for 3D model and SBSAR files by rendering
 * them. The supported set is the Assimp extensions plus SBSAR, GLB, GLTF and 3MF.
 * ReadThumbnailAsync serializes all requests through one AsyncLock and dispatches by extension to
 * a per-format action, each given a square thumbnail size and a fixed 800×800 original size.
 * Image-stream and full-size requests always report nothing readable. When a
 * ModelVisualizerInitialized message arrives, a thread-pool task raises PreviewsGenerationChanged
 * with the extensions whose previews a visualizer version change affects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.IO;

using Connecter.IO;
using Connecter.Model;
using Connecter.Threading;
using Connecter.Diagnostics;

using sybelio;
using sybelio.IO;
using System.Collections.Immutable;

namespace Connecter.Components.ModelsVisualizer
{
    [Export(typeof(IPreviewReader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ModelVisualizerImageReader : IPreviewReader, IImageFilePreviewReader
    {
        /// <summary>
        /// Every generated thumbnail reports 800×800 as its original size, because this reader
        /// offers no full-size preview.
        /// </summary>
        private const int FullSizeWidth = 800;
        private const int FullSizeHeight = 800;

        private readonly IFileSystem mFileSystem;
        private readonly IPreviewsFromOSReader mPreviewsFromOSReader;
        private readonly IImagePreviewsGenerator mImagePreviesGenerator;
        /// <summary>
        /// Built once in the constructor and never changed afterwards, so CanRead and
        /// AllSupportedExtensions always see the same set.
        /// </summary>
        private readonly ImmutableHashSet<FileExtension> mExtensions;

        #region IPreviewImageReader

        /// <summary>
        /// Raised from a thread-pool task, never on the thread that published
        /// ModelVisualizerInitialized.
        /// </summary>
        public event SingleValueArgsEventHandler<IEnumerable<FileExtension>> PreviewsGenerationChanged;        
        public PreviewReaderPriority Priority => PreviewReaderPriority.High;
        public IEnumerable<FileExtension> AllSupportedExtensions => mExtensions;
        public IEnumerable<FileExtension> SupportedImageExtensions { get; private set; }
        public bool SupportsFullSizePreview => false;

        [ImportingConstructor]
        public ModelVisualizerImageReader(IFileSystem fileSystem, IPreviewsFromOSReader previewsFromOSReader, IImagePreviewsGenerator imagePreviesGenerator)
        {
            mFileSystem = fileSystem;
            mPreviewsFromOSReader = previewsFromOSReader;
            mImagePreviesGenerator = imagePreviesGenerator;

            // Empty, matching CanReadImage, which always returns false.
            SupportedImageExtensions = Enumerable.Empty<FileExtension>();

            // Union and the hash set keep each extension only once. For example, if the Assimp
            // list already holds GLB, the set still contains one GLB entry.
            mExtensions = AssimpSupportedExtensions.Extensions.Select(e => FileExtension.Create(e))
                .Union(new []
                {
                    FileExtensions.SBSAR,
                    FileExtensions.GLB,
                    FileExtensions.GLTF,
                    FileExtensions._3MF
                })
                .ToImmutableHashSet();

            // NOTE: We only register this handler with Sequential. Should it break we should decide if we should use special handling.
            MessageBus.RegisterEventHandler((ModelVisualizerInitialized evnt) =>
            {
                // The handler returns as soon as it has queued a task, so the publisher is not
                // blocked by the event subscribers.
                OnModelVisualizerInitializedDomainEventHandler(evnt);
            }, EventRegistrationOptions.None);
        }

        public bool CanRead(FileExtension ext)
        {
            // Membership in the set built by the constructor decides support; GenerateImageCore
            // itself does not check it again.
            return mExtensions.Contains(ext);
        }

        public bool CanReadImage(FileExtension ext)
        {
            // This reader never decodes raw image streams, so the stream-based methods below
            // return empty results.
            return false;
        }

        /// <summary>
        /// Width and height are both PreviewThumbBigSide, so the thumbnail is square; for example,
        /// 256 gives a 256×256 viewport. The lock is held during the entire synchronous render, so
        /// concurrent calls wait in turn. ConfigureAwait(false) lets the render continue on
        /// whichever thread completes the lock acquisition.
        /// </summary>
        public async Task<ThumbnailData> ReadThumbnailAsync(FilePath filePath, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            // NOTE: We lock retrieving a preview to not confuse Assimp. Its native functions can be called
            // more than one thread at a time as per documentation but it makes it confused.
            using (IDisposable lockDisposable = await mLock.AcquireLockAsync(cancellation).ConfigureAwait(false))
            {
                return GenerateImageCore(filePath, cancellation, options.PreviewThumbBigSide, options.PreviewThumbBigSide);
            }
        }

        public Task<ThumbnailData> ReadImageThumbnailAsync(Stream stream, FileExtension format, ThumbnailGenerationOptions options, CancellationToken cancellation)
        {
            return Task.FromResult(ThumbnailData.NotReadable);
        }

        public Task<BitmapSource> ReadFullSizeImageAsync(FilePath filePath, ImageGenerationOptions options, CancellationToken cancellation)
        {
            // Null signals that no full-size image exists, consistent with SupportsFullSizePreview
            // being false.
            return Task.FromResult<BitmapSource>(null);
        }

        public Task<BitmapSource> ReadImageFullSizePreviewAsync(Stream stream, FileExtension format, ImageGenerationOptions options, CancellationToken cancellation)
        {
            return Task.FromResult<BitmapSource>(null);
        }

        #endregion

        /// <summary>
        /// With the Shared creation policy, MEF gives one reader per container, so this single lock
        /// serializes renders of every format, not only the Assimp ones.
        /// </summary>
        private readonly AsyncLock mLock = new AsyncLock();

        /// <summary>
        /// Checks run in this order: SBSAR, then GLTF or GLB, then 3MF. Every other extension falls
        /// through to the Assimp action, and width and height arrive equal from ReadThumbnailAsync.
        /// </summary>
        private ThumbnailData GenerateImageCore(
            FilePath filePath, CancellationToken cancellation, int width, int height)
        {
            if (filePath.FileExtension.IsSBSAR())
            {
                // SBSAR is the only format whose action receives neither the file system nor the
                // preview generator.
                return GenerateSBSARPreview(filePath, width, height, cancellation);
            }
            else if (filePath.FileExtension.IsGLTForGLB())
            {                
                return GenerateGltfPreview(filePath, width, height, cancellation);
            }
            else if (filePath.FileExtension.Is3mf())
            {
                return Generate3mfPreview(filePath, width, height, cancellation);
            }
            else
            {
                return GenerateAssimpSupportedFileImage(filePath, width, height, cancellation);
            }
        }

        private ThumbnailData GenerateSBSARPreview(FilePath filePath, int width, int height, CancellationToken cancellation)
        {
            Size thumbnailSize = new Size(width, height);
            Size originalSize = new Size(FullSizeWidth, FullSizeHeight);

            var action = new GenerateSBSARThumbnailAction(new GenerateSBSARThumbnailActionParams(
                filePath, thumbnailSize, originalSize, cancellation));

            return action.Execute();
        }
        
        private ThumbnailData GenerateGltfPreview(FilePath filePath, int width, int height, CancellationToken cancellation)
        {            
            Size thumbnailSize = new Size(width, height);
            Size originalSize = new Size(FullSizeWidth, FullSizeHeight);

            var action = new GenerateGltfThumbnailAction(mFileSystem, new GenerateGltfThumbnailActionParams(
                filePath, thumbnailSize, originalSize, cancellation));

            return action.Execute();
        }

        private ThumbnailData Generate3mfPreview(FilePath filePath, int width, int height, CancellationToken cancellation)
        {
            Size thumbnailSize = new Size(width, height);
            Size originalSize = new Size(FullSizeWidth, FullSizeHeight);

            // The 3MF action is the only one that also receives the OS previews reader.
            var action = new Generate3mfThumbnailAction(mFileSystem, mPreviewsFromOSReader, mImagePreviesGenerator,
                new Generate3mfThumbnailActionParams(filePath, thumbnailSize, originalSize, cancellation));

            return action.Execute();
        }

        private ThumbnailData GenerateAssimpSupportedFileImage(FilePath filePath, int width, int height, CancellationToken cancellation)
        {
            Size thumbnailSize = new Size(width, height);
            Size originalSize = new Size(FullSizeWidth, FullSizeHeight);

            var action = new GenerateThumbnailWithAssimpAction(mFileSystem, mImagePreviesGenerator,
                new GenerateAssimpSupportedFileImageActionParams(filePath, thumbnailSize, originalSize, cancellation));

            return action.Execute();
        }

        private void RaisePreviewsGenerationChanged(IEnumerable<FileExtension> extensions)
        {
            // The null-conditional call makes raising the event a no-op when there are no
            // subscribers.
            PreviewsGenerationChanged?.Invoke(this, new SingleValueEventArgs<IEnumerable<FileExtension>>(extensions));
        }

        /// <summary>
        /// Collects the affected extensions of every Assimp change made after the old version. The
        /// HashSet merges duplicates, so changes touching {obj, fbx} and {fbx} raise {obj, fbx}. If
        /// there are no changes, the event is still raised, with an empty set.
        /// </summary>
        private void HandleAssimpVisualizerVersionChanged(VisualizerVersionChange assimpVisualizerVersionChange)
        {
            IEnumerable<VisualizerChange> changes = ModelsVisualizerInfo
                .GetAssimpVisualizerChangesAfterVersion(assimpVisualizerVersionChange.OldVersion);

            var affectedExtensions = new HashSet<FileExtension>();

            foreach (VisualizerChange change in changes)
            {
                affectedExtensions.AddRange(change.AffectedExtensions);
            }

            RaisePreviewsGenerationChanged(affectedExtensions);
        }

        /// <summary>
        /// When both visualizers changed, every supported extension is reported. When only one
        /// changed, the event covers that visualizer's extensions, and when neither changed,
        /// nothing is raised.
        /// </summary>
        private void OnModelVisualizerInitializedDomainEventHandler(ModelVisualizerInitialized evnt)
        {
            Task.Run(() =>
            {                
                if (evnt.HasAssimpVisualizerVersionChanged && evnt.HasSubstanceVisualizerVersionChanged)
                {
                    RaisePreviewsGenerationChanged(ModelVisualizerSupportedExtensions.GetAllSupportedExtensions());
                }
                else if (evnt.HasAssimpVisualizerVersionChanged)
                {                    
                    HandleAssimpVisualizerVersionChanged(evnt.AssimpVisualizerVersionChange);
                }
                else if (evnt.HasSubstanceVisualizerVersionChanged)
                {
                    // Changes for SBSAR version has been introduced. If more changes are needed 
                    // modify this accordingly.
                    RaisePreviewsGenerationChanged(new [] { FileExtensions.SBSAR });
                }
            });
        }
    }
}
