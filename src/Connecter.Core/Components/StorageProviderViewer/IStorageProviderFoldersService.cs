/*
 * Contract for browsing and changing a remote storage folder. It lists the items in a web
 * directory, deletes an item, and uploads a stream to a web file path. It can also share a file,
 * returning a string, and download file content, optionally through a compression service. The
 * StorageItemDeleted and FileUploaded events report deletions and uploads.
 */
namespace Connecter.Components.StorageProviderViewer
{
    using System.IO;
    using System.Threading.Tasks;

    using sybelio;

    using Connecter.Compression;
    using Connecter.IO;

    public interface IStorageProviderFoldersService
    {
        string StorageName { get; }

        Task<System.Collections.Generic.IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath,
            GetStorageItemsOptions options = 0);

        Task DeleteItemAsync(StorageItem storageItem);

        Task UploadFileAsync(WebFilePath filePath, Stream stream);

        Task<string> ShareFileAsync(StorageFile storageFile);

        Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile);

        Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile, ICompressionService compressionService);

        event SingleValueArgsEventHandler<StorageItem> StorageItemDeleted;

        event SingleValueArgsEventHandler<WebFilePath> FileUploaded;
    }
}
