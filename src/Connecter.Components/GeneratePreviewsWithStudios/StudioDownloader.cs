/*
 * Fetches a studio's package bytes from its download URL and passes them to
 * StudiosInFileSystemService, which unpacks them into the local library as not user-added. The
 * file path that the service returns is then stored back on the studio object. The library root is
 * shared with the service rather than held here.
 */
using System.Threading.Tasks;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
    internal class StudioDownloader
    {
        private readonly StudiosInFileSystemService mStudiosInFileSystemService;
        private readonly Web.IWebClient mWebClient;

        /// <summary>
        /// Reads through to the service, so it always reflects the service's current root.
        /// </summary>
        public IO.DirectoryPath StudiosLibraryRootDirectoryPath => mStudiosInFileSystemService.StudiosLibraryRootDirectoryPath;

        public StudioDownloader(
            Web.IWebClient webClient,
            StudiosInFileSystemService studiosInFileSystemService)
        {
            mWebClient = webClient;
            mStudiosInFileSystemService = studiosInFileSystemService;
        }

        /// <summary>
        /// The studio must be a PreviewRenderingStudio, or the cast on the last line throws
        /// InvalidCastException after the package has already been unpacked to disk.
        /// </summary>
        public async Task DownloadAsync(
            IPreviewRenderingStudio studio)
        {
            byte[] studioPackageData = await mWebClient.DownloadDataAsync(studio.DownloadUrl).ConfigureAwait(false);
            IO.FilePath studioFilePath = mStudiosInFileSystemService.AddStudioFromPackage(
                studio.Guid,
                studio.StudioFileName,
                studioPackageData,
                isUserAdded: false);
            ((PreviewRenderingStudio)studio).StudioFilePath = studioFilePath;
        }
    }
}
