/*
 * Downloads the remote studio library manifest and returns the studio entries it lists.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Connecter.Web;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class StudiosWebRepository
    {
        private const string StudiosManifestUrl = "https://studio-storage.example/studio_library.json";
        private readonly Web.IWebClient mWebClient;

        public StudiosWebRepository(Web.IWebClient webClient)
        {
            mWebClient = webClient;
        }

        public async Task<IEnumerable<PreviewStudioManifestForWebLibrary>> GetStudiosAsync(CancellationToken cancellation)
        {
            // The token is not passed to the download, so cancellation is only seen after the
            // whole manifest has arrived.
            var manifest = await mWebClient.DownloadJsonDataAsync<StudioManifest>(StudiosManifestUrl).ConfigureAwait(false);
            cancellation.ThrowIfCancellationRequested();
            return manifest.Studios;
        }
    }
}
