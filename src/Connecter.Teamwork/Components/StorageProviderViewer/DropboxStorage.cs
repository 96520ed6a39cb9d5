/*
 * Adapts a DropboxApi instance to the IStorage interface by turning storage items and web paths
 * into slash-prefixed full path strings before each API call. Folder listings either go straight
 * to the API with translated option flags or, when subfolders are requested, are expanded here one
 * folder call at a time. The API reference given to the constructor is the only state, and every
 * method shares it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.IO;
using Connecter.Teamwork.Components.VersionControlSystem.Dropbox;

namespace Connecter.Components.StorageProviderViewer
{
    internal class DropboxStorage : IStorage
    {
        private readonly DropboxApi mStorageApi;

        public string Name
        {
            get { return "Dropbox"; }
        }

        public DropboxStorage(DropboxApi storageApi)
        {
            mStorageApi = storageApi;
        }

        public async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(
            WebDirectoryPath directoryPath, GetStorageItemsOptions options)
        {
            // With subfolders requested, the tree is walked locally with one API listing per
            // folder; otherwise a single call lists the given folder.
            if (options.IncludeSubfolders())
                return await GetStorageItemsInFolderAndSubfoldersAsync(directoryPath, options).ConfigureAwait(false);

            return await mStorageApi.GetStorageItemsInFolderAsync(directoryPath, GetListItemOptions(options))
                .ConfigureAwait(false);
        }

        public async Task DeleteItemAsync(StorageItem storageItem)
        {
            // Items that are neither a StorageFolder nor a StorageFile fail both checks, so
            // nothing is deleted and no error is raised.
            if (storageItem is StorageFolder)
                await mStorageApi.DeleteFolderAsync(((StorageFolder) storageItem).DirectoryPath.FullPathStartingWithSlashPrefix).ConfigureAwait(false);
            else if (storageItem is StorageFile)
                await mStorageApi.DeleteFileAsync(((StorageFile) storageItem).FilePath.FullPathStartingWithSlashPrefix).ConfigureAwait(false);

        }

		public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile)
        {
			return mStorageApi.DownloadFileAsync(storageFile.FilePath.FullPathStartingWithSlashPrefix);
        }

        public async Task<DownloadFileContentResult> DownloadFileContentAsync(
            StorageFile storageFile, ICompressionService compressionService)
        {
			var downloadResult = await mStorageApi.DownloadFileAsync(storageFile.FilePath.FullPathStartingWithSlashPrefix).ConfigureAwait(false);
            // A failed download is returned unchanged, so the compression service is never handed
            // missing content.
            if (!downloadResult.IsSuccessful)
                return downloadResult;

            var decompressed = await compressionService.DecompressAsync(downloadResult.FileContent).ConfigureAwait(false);
			// The result is rebuilt around the decompressed content rather than the raw downloaded
			// bytes.
			return DownloadFileContentResult.Successful(decompressed);
        }

        public Task<string> ShareFileAsync(StorageFile storageFile)
        {
			return mStorageApi.ShareFileAsync(storageFile.FilePath.FullPathStartingWithSlashPrefix);
        }

        public async Task UploadFileAsync(WebFilePath filePath, System.IO.Stream stream)
        {
			// CancellationToken.None is passed, so callers of this method cannot cancel the
			// upload.
			await mStorageApi.UploadFileAsync(filePath.FullPathStartingWithSlashPrefix, stream, System.Threading.CancellationToken.None).ConfigureAwait(false);
        }

        private async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAndSubfoldersAsync(
            WebDirectoryPath directoryPath, GetStorageItemsOptions options)
        {
            // Only the deleted-items flag goes to the API. GetFilesOnly is left out because each
            // listing must still return folders for the walk to descend into them, and the
            // files-only filter is applied locally further down.
            var listOptions = ListDropboxItemOptions.None;
            if (options.IncludeDeletedItems())
                listOptions = ListDropboxItemOptions.IncludeDeletedItems;

            var returnStorageItems = new List<StorageItem>();
            // The stack gives depth-first order. For example, if the root holds folders A then B,
            // B is popped first and its whole subtree is listed before A.
            var foldersToCheck = new Stack<WebDirectoryPath>();
            foldersToCheck.Push(directoryPath);

            do
            {
                var nextFolder = foldersToCheck.Pop();

                var storageItems = await mStorageApi.GetStorageItemsInFolderAsync(nextFolder, listOptions).ConfigureAwait(false);
                foreach (var storageItem in storageItems)
                {
                    if (storageItem is StorageFile) 
                    {
                        var checkFile = (StorageFile)storageItem; //Files are returned whatever their size, as DBX does not return file sizes for subfolder results
                        returnStorageItems.Add(checkFile);
                    }
                    
                    else if(storageItem is StorageFolder)
                    {
                        foldersToCheck.Push(((StorageFolder) storageItem).DirectoryPath);

                        // Folders are always pushed for traversal but are reported only when
                        // files-only was not requested.
                        if (!options.GetFilesOnly())
                            returnStorageItems.Add(storageItem);
                    }
                }
            } while (foldersToCheck.Count > 0);

            return returnStorageItems;
        }

        private ListDropboxItemOptions GetListItemOptions(GetStorageItemsOptions options)
        {
            var listOptions = ListDropboxItemOptions.None;
            if (options.IncludeDeletedItems())
                listOptions |= ListDropboxItemOptions.IncludeDeletedItems;

            if (options.GetFilesOnly())
                listOptions |= ListDropboxItemOptions.GetFilesOnly;

            return listOptions;
        }
    }
}
