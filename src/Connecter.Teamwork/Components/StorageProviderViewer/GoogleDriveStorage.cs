/*
 * Adapts a Google Drive API object to the IStorage interface, so the storage viewer can list,
 * delete, upload, share and download items. Listing calls the API for one folder, or for the root
 * when the path is null or empty. It then maps each returned drive item to a StorageFile or
 * StorageFolder whose path is built from the requested folder path plus the item's name. Recursive
 * listing walks folders with an explicit stack and reuses the single-folder listing for each one.
 * Operations on an existing item pass its bin flag through as a list option, so items in the bin
 * can still be addressed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.IO;
using Connecter.Teamwork.Components.VersionControlSystem.Google.Drive;

namespace Connecter.Components.StorageProviderViewer {
    internal class GoogleDriveStorage : IStorage {
        #region fields
        /// <summary>
        /// The only state in the class; every operation delegates to this API object, which is set
        /// once in the constructor.
        /// </summary>
        private readonly Connecter.Teamwork.Components.VersionControlSystem.Google.Drive.GoogleDriveApi mStorageApi;
        #endregion

        #region constructors
        public GoogleDriveStorage(Connecter.Teamwork.Components.VersionControlSystem.Google.Drive.GoogleDriveApi storageApi) {
            mStorageApi = storageApi;
        }
        #endregion

        #region implementation IStorage
        /// <summary>Name of the storage.</summary>
        public String Name => "Google Drive";
        /// <summary>Returns async all storage items (including all subfolders when requested) in the given <paramref name="directoryPath" />.</summary>
        public async Task<IEnumerable<Connecter.IO.StorageItem>> GetStorageItemsInFolderAsync(Connecter.WebDirectoryPath directoryPath, Connecter.IO.GetStorageItemsOptions options) {
            // When subfolders are requested, the walk below visits every nested folder; otherwise
            // only the direct children of directoryPath are listed.
            if (options.IncludeSubfolders()) {
                return await GetStorageItemsInFolderAndSubfoldersAsync(directoryPath, options).ConfigureAwait(false);
            }
            return await GetStorageItemsInFolderCoreAsync(directoryPath, options).ConfigureAwait(false);
        }
        /// <summary>Deletes the specified <paramref name="storageItem" />.</summary>
        public async Task DeleteItemAsync(Connecter.IO.StorageItem storageItem) {
            // The item's bin flag chooses the list option, so an item in the bin is looked up with
            // deleted items included.
            await mStorageApi.DeleteItemAsync(storageItem.Path, GetListItemsOptions(storageItem)).ConfigureAwait(false);
        }
        /// <summary>Uploads the specified <paramref name="stream" /> to the given <paramref name="filePath" />.</summary>
        public Task UploadFileAsync(Connecter.WebFilePath filePath, Stream stream) {
            // Uploads always pass None, so the target path is resolved without deleted items.
            return mStorageApi.UploadFileAsync(
                filePath: filePath.ToWebResourcePath(),
                contentStream: stream,
                options: Connecter.Teamwork.Components.VersionControlSystem.Google.Drive.ListDriveItemsOptions.None
            );
        }
        /// <summary>Shares the specified <paramref name="storageFile" />.</summary>
        public async Task<string> ShareFileAsync(Connecter.IO.StorageFile storageFile) {
            return await mStorageApi.ShareFileAsync(storageFile.Path, GetListItemsOptions(storageFile)).ConfigureAwait(false);
        }
        /// <summary>Downloads the specified <paramref name="file" />.</summary>
        public Task<Connecter.DownloadFileContentResult> DownloadFileContentAsync(Connecter.IO.StorageFile file) {
            return mStorageApi.DownloadFileAsync(
                filePath: file.Path,
                options: GetListItemsOptions(file)
            );
        }
        /// <summary>Downloads the specified <paramref name="file" />.</summary>
        public Task<Connecter.DownloadFileContentResult> DownloadFileContentAsync(Connecter.IO.StorageFile file, Connecter.Compression.ICompressionService compressionService) {
            return mStorageApi.DownloadFileAsync(
                filePath: file.Path,
                compressionService: compressionService,
                options: GetListItemsOptions(file)
            );
        }
        #endregion

        #region methods
        /// <summary>
        /// Maps the caller's listing options to the Drive option: IncludeDeletedItems when deleted
        /// items are requested, otherwise None; no other flag is passed through.
        /// </summary>
        private Teamwork.Components.VersionControlSystem.Google.Drive.ListDriveItemsOptions GetListItemOptions(Connecter.IO.GetStorageItemsOptions options) {
            switch (options.IncludeDeletedItems()) {
                case true: return Teamwork.Components.VersionControlSystem.Google.Drive.ListDriveItemsOptions.IncludeDeletedItems;
                default: return Teamwork.Components.VersionControlSystem.Google.Drive.ListDriveItemsOptions.None;
            }
        }
        /// <summary>
        /// Same mapping as above, but driven by the item's own IsInBin flag rather than by caller
        /// options; delete, share and both downloads use it.
        /// </summary>
        private Teamwork.Components.VersionControlSystem.Google.Drive.ListDriveItemsOptions GetListItemsOptions(Connecter.IO.StorageItem storageItem) {
            switch (storageItem.IsInBin) {
                case true: return Teamwork.Components.VersionControlSystem.Google.Drive.ListDriveItemsOptions.IncludeDeletedItems;
                default: return Teamwork.Components.VersionControlSystem.Google.Drive.ListDriveItemsOptions.None;
            }
        }
        private IO.StorageItem CreateStorageItem(Teamwork.Components.VersionControlSystem.Google.Drive.DriveItem driveItem, WebDirectoryPath parentStorageFolder) {
            // Only this exact MIME type yields a folder; every other MIME type, including other
            // Google Apps types, becomes a file.
            return driveItem.MimeType == "application/vnd.google-apps.folder" ? CreateFolder(driveItem, parentStorageFolder) : CreateFile(driveItem, parentStorageFolder);
        }
        private IO.StorageItem CreateFile(Teamwork.Components.VersionControlSystem.Google.Drive.DriveItem driveItem, WebDirectoryPath parentStorageFolder) {
            return new IO.StorageFile(
                filePath: CreateFilePath(driveItem, parentStorageFolder),
                isInBin: driveItem.Trashed || driveItem.ExplicitlyTrashed,
                createdAt: driveItem.CreatedTime,
                size: driveItem.Size
            );
        }
        private IO.StorageItem CreateFolder(Teamwork.Components.VersionControlSystem.Google.Drive.DriveItem driveItem, WebDirectoryPath parentStorageFolder) {
            return new IO.StorageFolder(
                directoryPath: CreateFolderPath(driveItem, parentStorageFolder),
                isInBin: driveItem.Trashed || driveItem.ExplicitlyTrashed,
                createdAt: driveItem.CreatedTime
            );
        }
        private WebFilePath CreateFilePath(Teamwork.Components.VersionControlSystem.Google.Drive.DriveItem driveItem, WebDirectoryPath parentStorageFolder) {
            // Paths are rebuilt from the parent path and the item name rather than taken from
            // Drive, so an item named a.txt listed in folder docs gets a file path for a.txt under
            // docs.
            return parentStorageFolder.GetFilePath(fileName: driveItem.Name);
        }
        private WebDirectoryPath CreateFolderPath(Teamwork.Components.VersionControlSystem.Google.Drive.DriveItem driveItem, WebDirectoryPath parentStorageFolder) {
            return parentStorageFolder.GetChildPath(childName: driveItem.Name);
        }
        private async Task<IEnumerable<Connecter.IO.StorageItem>> GetStorageItemsInFolderCoreAsync(Connecter.WebDirectoryPath directoryPath, Connecter.IO.GetStorageItemsOptions options) {
            var directoryContent = default(ListDriveItemsResult);
            // A null or empty path means the Drive root, which has its own API call instead of a
            // path lookup.
            switch (directoryPath.IsNullOrEmpty()) {
                case true:
                    directoryContent = await mStorageApi.ListItemsInRootFolderAsync(
                        options: GetListItemOptions(options)
                    ).ConfigureAwait(false);
                    break;
                default:
                    directoryContent = await mStorageApi.ListItemsAsync(
                        folderPath: directoryPath.ToWebResourcePath(),
                        options: GetListItemOptions(options)
                    ).ConfigureAwait(false);
                    break;
            }
            // Each item gets directoryPath as its parent, even an empty one for the root; ToArray
            // runs the mapping once and returns a fixed array.
            return directoryContent.Files.Select(i => CreateStorageItem(i, directoryPath)).Where(i => i != null).ToArray();
        }
        private async Task<IEnumerable<Connecter.IO.StorageItem>> GetStorageItemsInFolderAndSubfoldersAsync(Connecter.WebDirectoryPath directoryPath, Connecter.IO.GetStorageItemsOptions options) {
            var resultItems = new List<Connecter.IO.StorageItem>();
            // An explicit stack replaces recursion: each folder is listed by one awaited call at a
            // time, and folders pushed last are listed first, so the result is not in tree order.
            var stack = new Stack<Connecter.WebDirectoryPath>();
            stack.Push(directoryPath);
            while (stack.Count > 0) {
                var subDirectoryPath = stack.Pop();
                var storageItems = await GetStorageItemsInFolderCoreAsync(subDirectoryPath, options).ConfigureAwait(false);
                foreach (var storageItem in storageItems) {
                    switch (storageItem) {
                        case IO.StorageFile storageFile:
                            resultItems.Add(storageFile);
                            break;
                        case IO.StorageFolder folder:
                            // Folders are always queued for descent, even when GetFilesOnly keeps
                            // them out of the result. If the root lists file f and then folder d,
                            // and d holds file g, the result is f, d, g, or f, g with files only.
                            stack.Push(folder.DirectoryPath);
                            if (!options.GetFilesOnly()) {
                                resultItems.Add(storageItem);
                            }
                            break;
                    }
                }
            }
            // Returned as the built List; an empty folder tree gives an empty result.
            return resultItems;
        }
        #endregion
    }
}
