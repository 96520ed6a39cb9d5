/*
 * Reads which renderer a C4D file is set to use and turns it into one of the application's own
 * renderer descriptors. GetActiveRendererAsync first asks the injected file content service
 * whether the file's content is on disk. It then has the reader created in the constructor read
 * the renderer, and maps the reader's enum through GetRendererInfo. Each outcome is wrapped in a
 * ReadMetadataFromFileResult, so callers can tell content that is not on disk apart from a file
 * with no renderer set.
 */
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Sybelio.FileFormats.C4D;
using JetBrains.Annotations;
using System.ComponentModel.Composition;

namespace Connecter.Model
{
    [UsedImplicitly]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IC4dFilesManager))]
    internal class C4dFilesManager : IC4dFilesManager
    {
        private readonly IFileContentService mFileContentService;
        /// <summary>
        /// One reader instance serves every call. Because the class is exported as Shared and the
        /// work runs in Task.Run, calls from different threads can reach this reader at the same
        /// time.
        /// </summary>
        private readonly C4DFileReader mC4dFileReader;

        [ImportingConstructor]
        public C4dFilesManager(IFileContentService fileContentService)
        {
            mFileContentService = fileContentService;

            mC4dFileReader = new C4DFileReader();
        }

        public Task<ReadMetadataFromFileResult<RendererInfo>> GetActiveRendererAsync(FilePath filePath, CancellationToken cancellation)
        {
            // The check and the read run on a thread-pool thread, so the synchronous file read
            // does not block the caller. The cancellation token reaches only the availability
            // check.
            return Task.Run(async () =>
            {
                // Can the file content be read on disk?
                bool isContentAvailableOnDisk = await mFileContentService.IsContentAvailableOnDiskAsync(filePath, cancellation).ConfigureAwait(false);
                // When the content is not on disk, no read is attempted and the result carries
                // Renderers.None.
                if (!isContentAvailableOnDisk)
                {
                    return ReadMetadataFromFileResult.FileContentNotAvailableOnDisk(Renderers.None);
                }

                C4DRenderer c4dRenderer = mC4dFileReader.GetActiveRenderer(filePath.FullPath);

                // C4DRenderer.None from the reader becomes a NotAvailable result rather than a
                // Successful one holding Renderers.None.
                if (c4dRenderer == C4DRenderer.None)
                {
                    return ReadMetadataFromFileResult.NotAvailable(Renderers.None);
                }

                RendererInfo rendererInfo = GetRendererInfo(c4dRenderer);

                return ReadMetadataFromFileResult.Successful(rendererInfo);
            });
        }

        /// <summary>
        /// Maps each known C4D renderer value to one Renderers entry, and some names differ; for
        /// example FireRender becomes ProRenderer. Any value without a case, including None, falls
        /// to the default and yields Renderers.None.
        /// </summary>
        private RendererInfo GetRendererInfo(C4DRenderer c4dRenderer)
        {
            switch (c4dRenderer)
            {
                case C4DRenderer.Standard:
                    {
                        return Renderers.C4dStandard;
                    }

                case C4DRenderer.Software:
                    {
                        return Renderers.C4dSoftware;
                    }

                case C4DRenderer.Hardware:
                    {
                        return Renderers.C4dHardware;
                    }

                case C4DRenderer.Physical:
                    {
                        return Renderers.C4dPhysical;
                    }

                case C4DRenderer.Cineman:
                    {
                        return Renderers.Cineman;
                    }

                case C4DRenderer.FireRender:
                    {
                        return Renderers.ProRenderer;
                    }

                case C4DRenderer.VRay:
                    {
                        return Renderers.VRay;
                    }

                case C4DRenderer.Corona:
                    {
                        return Renderers.Corona;
                    }

                case C4DRenderer.Octane:
                    {
                        return Renderers.Octane;
                    }

                case C4DRenderer.Arnold:
                    {
                        return Renderers.Arnold;
                    }

                case C4DRenderer.Redshift:
                    {
                        return Renderers.Redshift;
                    }

                default:
                    {
                        return Renderers.None;
                    }
            }
        }
    }
}
