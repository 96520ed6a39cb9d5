/*
 * Reads Max file metadata (version name, assigned renderer and scene statistics) on thread-pool
 * tasks and wraps each outcome in a ReadMetadataFromFileResult. Each query has a Stream overload
 * that reads directly and a FilePath overload that first asks the content service whether the
 * file's content is on disk. Per-item scene info goes through an external-property supplier built
 * in the constructor, which is handed GetSceneInfoAsync as its way to produce the value. The
 * reader's renderer enum values are mapped to the application's Renderers entries, and any value
 * not listed becomes Renderers.None.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model
{
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using Sybelio.FileFormats.Max;
    using sybelio.IO;

    [Export(typeof(IMaxFilesManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MaxFilesManager : IMaxFilesManager
    {
        /// <summary>
        /// Name given to the supplier to identify the scene-info property.
        /// </summary>
        private const string SceneInfoPropertyName = "MaxFileSceneInfo";
        private readonly ItemExternalPropertySupplier<ISceneInfo> mSceneInfoSupplier;
        private readonly IMaxFileReader mMaxFileReader;
        private readonly IFileSystem mFileSystem;
        private readonly IFileContentService mFileContentService;

        [ImportingConstructor]
        public MaxFilesManager(IFileSystem fileSystem, IFileContentService fileContentService)
        {
            mFileSystem = fileSystem;
            mFileContentService = fileContentService;
            // The reader is created here rather than imported, so every call on this shared
            // instance goes through the same reader object.
            mMaxFileReader = new MaxFileReader();

            // The supplier must be built after mFileSystem and mFileContentService are assigned,
            // because both are passed in and would otherwise be null.
            mSceneInfoSupplier = new ItemExternalPropertySupplier<ISceneInfo>(
                mFileSystem,
                mFileContentService,
                SceneInfoPropertyName,
                GetSceneInfoAsync);
        }

        public Task<ReadMetadataFromFileResult<string>> GetMaxFileVersionAsync(Stream stream, CancellationToken cancellation)
        {
            // The token passed to Task.Run only stops the work if it is cancelled before the task
            // starts, because the read itself never sees the token. The read runs on a pool thread
            // while the caller still owns the stream, so the stream should not be used elsewhere
            // until the task completes.
            return Task.Run(() =>
                {
                    MaxFileVersion version;
                    if (mMaxFileReader.ReadFileVersion(stream, out version))
                    {
                        return ReadMetadataFromFileResult.Successful(version.Name);
                    }
                    // When ReadFileVersion returns false, the result is NotAvailable with a null
                    // value.
                    return ReadMetadataFromFileResult.NotAvailable<string>(null);
                },
                cancellation);
        }

        public Task<ReadMetadataFromFileResult<string>> GetMaxFileVersionAsync(FilePath filePath, CancellationToken cancellation)
        {
            return Task.Run(async () =>
            {
                // Content that is not on disk returns FileContentNotAvailableOnDisk at once, so
                // the reader never opens the path; the token also reaches this availability check.
                if (!await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false))
                {
                    return ReadMetadataFromFileResult.FileContentNotAvailableOnDisk<string>(null);
                }

                MaxFileVersion version;
                if (mMaxFileReader.ReadFileVersion(filePath.FullPath, out version))
                {
                    return ReadMetadataFromFileResult.Successful(version.Name);
                }
                return ReadMetadataFromFileResult.NotAvailable<string>(null);
            },
                cancellation);
        }

        public Task<ReadMetadataFromFileResult<RendererInfo>> GetMaxFileRendererAsync(Stream stream, CancellationToken cancellation)
        {
            return Task.Run(() =>
            {
                var result = mMaxFileReader.ReadAssignedRenderer(stream);
                if (result.HasRenderer)
                {
                    var rendererInfo = GetRendererInfo(result);
                    return ReadMetadataFromFileResult.Successful(rendererInfo);
                }
                // Unlike the version reads, a missing renderer reports Renderers.None as the value
                // instead of null.
                return ReadMetadataFromFileResult.NotAvailable(Renderers.None);
            },
                cancellation);
        }

        public Task<ReadMetadataFromFileResult<RendererInfo>> GetMaxFileRendererAsync(FilePath filePath, CancellationToken cancellation)
        {
            return Task.Run(async () =>
                {
                    if (!await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false))
                    {
                        return ReadMetadataFromFileResult.FileContentNotAvailableOnDisk(Renderers.None);
                    }

                    var result = mMaxFileReader.ReadAssignedRenderer(filePath.FullPath);
                    if (result.HasRenderer)
                    {
                        var rendererInfo = GetRendererInfo(result);
                        return ReadMetadataFromFileResult.Successful(rendererInfo);
                    }
                    return ReadMetadataFromFileResult.NotAvailable(Renderers.None);
                },
                cancellation);
        }

        public Task<ReadMetadataFromFileResult<ISceneInfo>> GetMaxFileSceneInfoAsync(Stream stream, CancellationToken cancellation)
        {
            return Task.Run(() =>
                {
                    var maxFileInfo = mMaxFileReader.ReadMaxFileInfo(stream);
                    if (maxFileInfo != null)
                    {
                        return ReadMetadataFromFileResult.Successful<ISceneInfo>(new MaxSceneInfo(maxFileInfo));
                    }
                    return ReadMetadataFromFileResult.NotAvailable<ISceneInfo>(null);
                },
                cancellation);
        }

        public Task<ReadMetadataFromFileResult<ISceneInfo>> GetMaxFileSceneInfoAsync(FilePath filePath, CancellationToken cancellation)
        {
            return Task.Run(() =>
                {
                    // This overload checks availability with the synchronous
                    // IsContentAvailableOnDisk, so the token does not reach that check.
                    if (!mFileContentService.IsContentAvailableOnDisk(filePath))
                    {
                        return ReadMetadataFromFileResult<ISceneInfo>.FileContentNotAvailableOnDisk(null);
                    }

                    var maxFileInfo = mMaxFileReader.ReadMaxFileInfo(filePath.FullPath);
                    if (maxFileInfo != null)
                    {
                        return ReadMetadataFromFileResult.Successful<ISceneInfo>(new MaxSceneInfo(maxFileInfo));
                    }
                    return ReadMetadataFromFileResult.NotAvailable<ISceneInfo>(null);
                },
                cancellation);
        }

        public Task<ReadMetadataFromFileResult<ISceneInfo>> GetMaxFileSceneInfoAsync(IBaseItem item, CancellationToken cancellation)
        {
            // Unlike the other FilePath overloads, this one makes no availability check of its
            // own; the supplier decides when GetSceneInfoAsync runs.
            return mSceneInfoSupplier.SupplyAsync(item, cancellation);
        }

        /// <summary>
        /// Maps the reader's renderer enum to the matching Renderers entry. A value the reader
        /// reports but that is not listed here falls to default, so a result with HasRenderer true
        /// and an unlisted value still ends as Successful(Renderers.None).
        /// </summary>
        private RendererInfo GetRendererInfo(ReadRendererResult result)
        {
            switch (result.Renderer)
            {
                case MaxRenderer.MentalRay:
                    return Renderers.MentalRay;
                case MaxRenderer.VRay:
                    return Renderers.VRay;
                case MaxRenderer.Maxwell:
                    return Renderers.Maxwell;
                case MaxRenderer.Corona:
                    return Renderers.Corona;
                case MaxRenderer.IRay:
                    return Renderers.IRay;
                case MaxRenderer.Scanline:
                    return Renderers.Scanline;
                case MaxRenderer.Octane:
                    return Renderers.Octane;
                case MaxRenderer.Arion:
                    return Renderers.Arion;
                case MaxRenderer.Indigo:
                    return Renderers.Indigo;
                case MaxRenderer.Brazil:
                    return Renderers.Brazil;
                case MaxRenderer.FryRender:
                    return Renderers.Fryrender;
                case MaxRenderer.FinalRender:
                    return Renderers.FinalRender;
                case MaxRenderer.TheaRender:
                    return Renderers.TheaRender;
                case MaxRenderer.FStorm:
                    return Renderers.FStorm;
                case MaxRenderer.Redshift:
                    return Renderers.Redshift;
                default:
                    return Renderers.None;
            }
        }

        /// <summary>
        /// Value factory for mSceneInfoSupplier. A missing file throws FileNotFoundException, which
        /// the async method stores in the returned task instead of throwing to the caller, and an
        /// unreadable file gives null. With no await, the read runs synchronously on the calling
        /// thread.
        /// </summary>
        private async Task<ISceneInfo> GetSceneInfoAsync(IBaseItem item, CancellationToken cancellation)
        {
            if (!mFileSystem.FileExists(item.FilePath))
            {
                throw new FileNotFoundException(string.Format("Cannot get scene info for {0}. The file is missing", item.FilePath));
            }

            var maxFileInfo = mMaxFileReader.ReadMaxFileInfo(item.FilePath.FullPath);
            if (maxFileInfo != null)
            {
                return new MaxSceneInfo(maxFileInfo);
            }
            return null;
        }
    }
}
