using System.Threading;
using System.Threading.Tasks;

namespace sybelio.api.Rest.Download
{
    /// <summary>
    /// Provides downloading of content.
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// Gets or sets number of retries if the download failed.
        /// </summary>
        int RetriesCount { get; set; }

        /// <summary>
        /// Downloads the sepecified url to a memory array.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        byte[] Download(string url);

        /// <summary>
        /// Async form of Download; the token lets a caller stop a long transfer, which a retry loop
        /// should honour too.
        /// </summary>
        Task<byte[]> DownloadAsync(string url, CancellationToken cancellation);

        /// <summary>
        /// Downloads the sepecified url to a file.
        /// </summary>
        /// <param name="url">The url.</param>
        /// <param name="filePath">The file.</param>
        void DownloadToFile(string url, string filePath);

        /// <summary>
        /// Async form of DownloadToFile; after cancellation the file at filePath may be partly
        /// written.
        /// </summary>
        Task DownloadToFileAsync(string url, string filePath, CancellationToken cancellation);
    }
}
