/*
 * Contract for a path-based file store: download, upload a byte array with cancellation, share a
 * file, delete a folder.
 */
using Connecter.Compression;

using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    interface IStorageProvider
    {
        Task<DownloadFileContentResult> DownloadFileAsync(string filePath);
        Task UploadFileAsync(string filePath, byte[] data, CancellationToken cancellation);
        Task<string> ShareFileAsync(string filePath);
        Task DeleteFolderAsync(string folderPath);
    }
}
