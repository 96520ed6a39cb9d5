/*
 * Downloads a studio package from the studio's download URL, unpacks it through
 * StudiosInFileSystemService under the studio's Guid and file name, and stores the resulting file
 * path on the studio object held in the params. Callers see the new path through that shared
 * PreviewRenderingStudio once ExecuteAsync completes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Web;
using Newtonsoft.Json;
using sybelio.IO;
using Connecter.Common;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Downloads a studio from the Internet
    /// </summary>
    internal class DownloadStudioAction
    {
        private readonly IWebClient mWebClient;
        private readonly StudiosInFileSystemService mStudiosInFileSystemService;
        private readonly DownloadStudioActionParams mParams;

        /// <summary>
        /// Returns the caller's own studio instance from the params, so the assignment in
        /// ExecuteAsync changes that object directly.
        /// </summary>
        private PreviewRenderingStudio Studio { get { return mParams.Studio; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public DownloadStudioAction(IWebClient webClient,
            StudiosInFileSystemService studiosInFileSystemService,
            DownloadStudioActionParams prms)
        {
            mWebClient = webClient;
            mStudiosInFileSystemService = studiosInFileSystemService;
            mParams = prms;
        }

        /// <summary>
        /// Executes the action
        /// </summary>
        public async Task ExecuteAsync()
        {
            // Download the package
            byte[] packageData = await mWebClient.DownloadDataAsync(Studio.DownloadUrl).ConfigureAwait(false);

            // Unpackage the studio
            FilePath studioFilePath = mStudiosInFileSystemService.AddStudioFromPackage(Studio.Guid, Studio.StudioFileName, packageData, false);
            // Set only after unpacking returns; if the download or AddStudioFromPackage throws,
            // StudioFilePath keeps its earlier value.
            Studio.StudioFilePath = studioFilePath;
        }
    }
}
