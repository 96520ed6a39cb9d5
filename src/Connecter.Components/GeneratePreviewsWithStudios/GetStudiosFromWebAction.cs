using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Web;
using Newtonsoft.Json;
using System.Threading;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Gets the studios from the Web and updates their downloaded state on the machine
    /// </summary>
    internal class GetStudiosFromWebAction
    {
        private readonly StudiosWebRepository mStudiosWebRepository;
        private readonly StudiosInFileSystemService mStudiosInFileSystemService;
        private readonly GetStudiosFromWebActionParams mParams;

        /// <summary>
        /// Cancellation is checked between steps, and the same token is also handed to the web and
        /// disk calls.
        /// </summary>
        private CancellationToken Cancellation { get { return mParams.Cancellation; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public GetStudiosFromWebAction(StudiosWebRepository studiosWebRepository,
            StudiosInFileSystemService studiosInFileSystemService,
            GetStudiosFromWebActionParams prms)
        {
            mStudiosWebRepository = studiosWebRepository;
            mStudiosInFileSystemService = studiosInFileSystemService;
            mParams = prms;
        }

        /// <summary>
        /// Gets the studios
        /// </summary>
        public async Task<IEnumerable<IPreviewRenderingStudio>> ExecuteAsync()
        {
            // Abort if cancelled
            Cancellation.ThrowIfCancellationRequested();

            // Download the list of studios from the web
            IEnumerable<PreviewStudioManifestForWebLibrary> studiosFromWeb = await mStudiosWebRepository.GetStudiosAsync(Cancellation).ConfigureAwait(false);
            // The results are copied into an array so the path assignments below apply to the same
            // instances that are returned. A lazy Select would build new objects on each pass and
            // lose those assignments.
            PreviewRenderingStudio[] webStudios = studiosFromWeb.Select(s => s.ToStudio()).ToArray();

            // Abort if cancelled
            Cancellation.ThrowIfCancellationRequested();

            // Check which studios we already have downloaded
            IEnumerable<PreviewRenderingStudio> studiosFromFS = mStudiosInFileSystemService.GetStudios(Cancellation);

            // Abort if cancelled
            Cancellation.ThrowIfCancellationRequested();

            // Mark any studios we already have downloaded
            CheckWhichWebStudioAreDownloaded(studiosFromFS, webStudios);

            // Only web studios are returned, in web order. Studios found only on disk are left
            // out.
            return webStudios;
        }

        /// <summary>
        /// Checks which of the web studios have already been downloaded
        /// </summary>
        private void CheckWhichWebStudioAreDownloaded(IEnumerable<PreviewRenderingStudio> studiosFromFS,
            IEnumerable<PreviewRenderingStudio> studiosFromWeb)
        {
            // We use a list here as that allows for Remove which will speed up checks in case of a large
            // number of stored studios.
            List<PreviewRenderingStudio> studiesOnDisk = studiosFromFS.ToList();
            foreach (PreviewRenderingStudio studioFromWeb in studiosFromWeb)
            {
                PreviewRenderingStudio matchingStudioOnDisk = studiesOnDisk.FirstOrDefault(s => s.Guid == studioFromWeb.Guid);
                // Removing the match lets each studio on disk pair with at most one web studio. If
                // the web list repeats a Guid, the later copy can only match another disk entry
                // with that Guid. A web studio with no match keeps its StudioFilePath unchanged.
                if (matchingStudioOnDisk != null)
                {
                    // We've found the web studio already here on the harddisk
                    studiesOnDisk.Remove(matchingStudioOnDisk);
                    studioFromWeb.StudioFilePath = matchingStudioOnDisk.StudioFilePath;
                }
            }
        }
    }
}
