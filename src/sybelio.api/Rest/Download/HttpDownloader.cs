/*
 * Downloads a URL's full response body as a byte array through requests made by an injected
 * factory, retrying failed attempts, and can save that body to a file. The file methods call the
 * matching download method first, so the whole body is in memory before any file is opened. The
 * sync and async paths share one factory and one retry count.
 */
namespace sybelio.api.Rest.Download {
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using Web;

    public class HttpDownloader : IDownloader {
        /// <summary>
        /// Total attempts, not extra retries: 5 allows up to five requests; at zero or below no
        /// request is made and the download methods return null.
        /// </summary>
        public int RetriesCount { get; set; }

        public HttpDownloader(IWebRequestFactory webRequestFactory) {
            mWebRequestFactory = webRequestFactory;
            RetriesCount = 5;
        }

        public byte[] Download(string url) {
            byte[] result = null;

            for (int i = 0; i < RetriesCount; ++i) {
                try {
                    result = mWebRequestFactory.CreateRequest(url).GetResponseData();
                }
                catch (Exception) {
                    // Only the last attempt's exception reaches the caller; earlier failures are
                    // dropped and the next attempt starts at once with a new request.
                    if (i == RetriesCount - 1)
                        throw;

                    continue;
                }

                break;
            }

            return result;
        }

        public void DownloadToFile(string url, string filePath) {
            byte[] result = Download(url);

            // FileMode.Create replaces any existing file; it is opened only after a successful
            // download, so a failed download leaves the file untouched.
            using (var stream = new FileStream(filePath, FileMode.Create))
                stream.Write(result, 0, result.Length);
        }

        public async Task<byte[]> DownloadAsync(string url, CancellationToken cancellation) {
            byte[] result = null;

            for (int i = 0; i < RetriesCount; ++i) {
                try {
                    result = await mWebRequestFactory.CreateRequest(url).GetResponseDataAsync(cancellation).ConfigureAwait(false);
                }
                catch (Exception) {
                    if (i == RetriesCount - 1)
                        throw;

                    continue;
                }

                break;
            }

            return result;
        }

        public async Task DownloadToFileAsync(string url, string filePath, CancellationToken cancellation) {
            byte[] result = await DownloadAsync(url, cancellation).ConfigureAwait(false);

            using (var stream = new FileStream(filePath, FileMode.Create))
                await stream.WriteAsync(result, 0, result.Length).ConfigureAwait(false);
        }

        readonly IWebRequestFactory mWebRequestFactory;
    }
}
