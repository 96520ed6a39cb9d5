using Connecter.Compression;
using Connecter.IO;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace Connecter.Components.StorageProviderViewer
{
    /// <summary>
    /// Generic interface for storage usage
    /// </summary>
    interface IStorage
    {
        /// <summary>
        /// Display name of the storage, separate from the path arguments the other members take.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets storage items in specified folder(@param directoryPath)
        /// </summary>
        /// <param name="directoryPath">Holds path to folder to enumerate items</param>
        /// <param name="options">Should return files only or directories with files</param>
        Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath, GetStorageItemsOptions options);

        /// <summary>
        /// Deletes item by selected path
        /// </summary>
        /// <param name="storageItem">holds data about item that should be deleted</param>
        Task DeleteItemAsync(StorageItem storageItem);

        /// <summary>
        /// Provide file shareing abilities, 
        /// depends on support on storage provider API
        /// </summary>
        /// <param name="storageFile">Item to share as public content</param>
        Task<string> ShareFileAsync(StorageFile storageFile);

        /// <summary>
        /// Upload file to desired web storage(Dropbox, S3, Google drive, Onedrive)
        /// </summary>
        /// <param name="filePath">Target file path in web storage</param>
        /// <param name="stream">File content</param>
        Task UploadFileAsync(WebFilePath filePath, Stream stream);

        /// <summary>
        /// Download file to local computer by @param storageFile
        /// </summary>
        /// <param name="storageFile">File item to download in local computer</param>
        Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile);

        /// <summary>
        /// Download file to local computer by specified parameters
        /// </summary>
        /// <param name="storageFile">File item to download in local computer</param>
        /// <param name="compressionService">Compression service</param>
        Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile, ICompressionService compressionService);
    }
}
