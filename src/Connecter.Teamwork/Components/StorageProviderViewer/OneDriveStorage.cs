/*
 * Adapts a OneDrive API client to the storage-provider interface. Deleting, downloading
 * (optionally through a compression service), sharing and uploading each forward to the matching
 * OneDriveApi call. Listing calls ListItemsAsync for one folder and turns each drive item into a
 * StorageFile or StorageFolder; any status other than success yields an empty sequence. Recursive
 * listing walks the folder tree with an explicit stack. It asks for every folder unfiltered so
 * that subfolders can still be found, and drops folders only when it collects the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.IO;
using Connecter.Teamwork.Components.VersionControlSystem.OneDrive;

namespace Connecter.Components.StorageProviderViewer
{
    internal class OneDriveStorage : IStorage
    {
        /// <summary>
        /// Client that every operation forwards to; assigned once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly OneDriveApi mStorageApi;

        /// <summary>
        /// Gets the display name of the storage provider.
        /// </summary>
        public string Name
        {
            get
            {
                return "OneDrive";
            }
        }

        public OneDriveStorage(OneDriveApi storageApi)
        {
            mStorageApi = storageApi;
        }

        /// <summary>
        /// Asynchronously gets the storage items in a given directory.
        /// </summary>
        public async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath, GetStorageItemsOptions options)
        {
            // The options choose between a one-level listing and a full traversal, and the
            // files-only flag is passed to either path.
            if (options.IncludeSubfolders())
            {
                return await GetStorageItemsFromFolderAndSubfoldersAsync(directoryPath, options.GetFilesOnly()).ConfigureAwait(false);
            }
            else
            {
                return await GetStorageItemsInFolderAsync(directoryPath, options.GetFilesOnly()).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asynchronously deletes an individual storage item from the data store.
        /// </summary>
        public Task DeleteItemAsync(StorageItem storageItem)
        {
            // Deletion and sharing pass the item's Path unchanged, while downloads and uploads
            // first convert their path with ToWebResourcePath.
            return mStorageApi.DeleteItemAsync(storageItem.Path);
        }

        /// <summary>
        /// Asynchronously downloads the content of the given file.
        /// </summary>
        public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile)
        {
            return mStorageApi.DownloadFileAsync(storageFile.FilePath.ToWebResourcePath());
        }

        /// <summary>
        /// Asynchronously downloads the content of the given file.
        /// Can use a compression service to compress the resulting stream as the file is downloaded.
        /// </summary>
        public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile, ICompressionService compressionService)
        {
            return mStorageApi.DownloadFileAsync(storageFile.FilePath.ToWebResourcePath(), compressionService);
        }

        /// <summary>
        /// Asynchronously shares the given file.
        /// </summary>
        public Task<string> ShareFileAsync(StorageFile storageFile)
        {
            return mStorageApi.ShareFileAsync(storageFile.Path);
        }

        /// <summary>
        /// Asynchronously uploads a file to the store.
        /// </summary>
        public Task UploadFileAsync(WebFilePath filePath, System.IO.Stream stream)
        {
            return mStorageApi.UploadFileAsync(stream, filePath.ToWebResourcePath());
        }

        /// <summary>
        /// Files carry their size and folders do not; both take the drive item's creation time and
        /// pass false as the second constructor argument.
        /// </summary>
        private StorageItem CreateStorageItem(DriveItemInfo driveItem)
        {
            if (driveItem.IsFile)
            {
                return new StorageFile(driveItem.Path.AsWebFilePath(), false, driveItem.CreatedDateTime, driveItem.Size);
            }
            else
            {
                return new StorageFolder(driveItem.Path.AsWebDirectoryPath(), false, driveItem.CreatedDateTime);
            }
        }

        private async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath, bool getFilesOnly)
        {
            var result = await mStorageApi.ListItemsAsync(directoryPath).ConfigureAwait(false);
            switch (result.Status)
            {
                case ListOneDriveItemsStatus.Successfull:
                    var items = result.Items;
                    // Filtering happens before mapping, so folder entries are never turned into
                    // StorageItems when only files are wanted.
                    if (getFilesOnly)
                    {
                        items = items.Where(i => i.IsFile);
                    }
                    // ToArray runs the mapping once, so callers enumerate a fixed result rather
                    // than re-running CreateStorageItem on each pass.
                    return items.Select(i => CreateStorageItem(i)).ToArray();

                // A missing folder and any unrecognised status both come back as an empty
                // sequence, so callers cannot tell a failure from an empty folder.
                case ListOneDriveItemsStatus.FolderNotFound:
                    return Enumerable.Empty<StorageItem>();

                default:
                    return Enumerable.Empty<StorageItem>();
            }
        }

        /// <summary>
        /// Uses an explicit stack instead of recursion, so the tree is walked depth-first, and a
        /// folder that cannot be listed simply adds nothing.
        /// </summary>
        private async Task<IEnumerable<StorageItem>> GetStorageItemsFromFolderAndSubfoldersAsync(WebDirectoryPath directoryPath, bool getFilesOnly)
        {
            var storageItems = new List<StorageItem>();
            var directories = new Stack<WebDirectoryPath>();
            directories.Push(directoryPath);

            while (directories.Count > 0)
            {
                var currentDirectoryPath = directories.Pop();
                // Always lists unfiltered, because subfolders must be seen to continue the walk
                // even when only files are returned.
                var directoryStorageItems = await GetStorageItemsInFolderAsync(currentDirectoryPath, false).ConfigureAwait(false);

                // Read all files and directories from the current folder
                foreach (var storageItem in directoryStorageItems)
                {
                    if (storageItem is StorageFile)
                    {
                        var storageFile = (StorageFile)storageItem;
                        storageItems.Add(storageFile);
                    }
                    else if (storageItem is StorageFolder)
                    {
                        // Every subfolder is pushed whatever the flag is. For example, a root
                        // holding a.txt and folder B, where B holds c.txt, gives [a.txt, c.txt]
                        // with getFilesOnly true and [a.txt, B, c.txt] with it false. Because of
                        // the stack, the last subfolder listed is visited first.
                        directories.Push(((StorageFolder)storageItem).DirectoryPath);
                        if (!getFilesOnly)
                        {
                            storageItems.Add(storageItem);
                        }
                    }
                }
            }
            return storageItems;
        }
    }
}
