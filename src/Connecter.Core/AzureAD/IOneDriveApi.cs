using System;
using System.Threading.Tasks;
using Connecter.Compression;

namespace Connecter.AzureAD
{
    /// <summary>
    /// File operations on OneDrive, with every item addressed by a WebResourcePath.
    /// </summary>
    public interface IOneDriveApi
    {
        Task<Boolean> FileExistsAsync(WebResourcePath path);

        Task UploadFileAsync(System.IO.Stream contentStream, WebResourcePath path);

        /// <summary>
        /// Overload that runs the content through the given compression service on upload.
        /// </summary>
        Task UploadFileAsync(System.IO.Stream contentStream, WebResourcePath path, ICompressionService compressionService);

        Task CopyFilesAsync(WebResourcePath srcPath, WebResourcePath destPath);

        Task<DownloadFileContentResult> DownloadFileAsync(WebResourcePath path);

        /// <summary>
        /// Overload that takes a compression service for the downloaded content; callers should
        /// pass the same kind used on upload.
        /// </summary>
        Task<DownloadFileContentResult> DownloadFileAsync(WebResourcePath path, ICompressionService compressionService);

        Task DeleteItemAsync(WebResourcePath path);

        /// <summary>
        /// Create a Shared link for a file and returns the link url.
        /// </summary>
        Task<String> ShareFileAsync(WebResourcePath path);
    }
}
