/*
 * Adapts a blob store API to the IStorage interface by turning a flat list of blobs into
 * StorageFile and StorageFolder items. GetStorageItemsInFolderAsync lists the blobs under a path
 * once. It then picks one of three builders, based on the options and the path: a recursive
 * listing of files plus one folder per distinct blob directory, a root listing, or the direct
 * contents of one folder. Folder items are built from the directory parts of blob paths, and a
 * HashSet removes duplicates. Delete, download, share and upload calls pass straight through to
 * the wrapped API.
 */
using Connecter.Teamwork.Components.VersionControlSystem.Azure;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Connecter.IO;
using System.Linq;
using System.IO;
using Connecter.Compression;

namespace Connecter.Components.StorageProviderViewer
{
    class AzureBloblStorage : IStorage
    {
        /// <summary>
        /// The only dependency; every member except Name delegates to it.
        /// </summary>
        private readonly AzureBlobStoreApi mStorageApi;

        public string Name 
        { 
            get 
            { 
                return "Azure Blob Storage"; 
            }
        }

        public AzureBloblStorage (AzureBlobStoreApi storageApi)
        {
            mStorageApi = storageApi;
        }

        public async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath, GetStorageItemsOptions options)
        {
            var result = await mStorageApi.ListBlobsAsync(directoryPath)
                                          .ConfigureAwait(false);

            IEnumerable<StorageItem> storageItems = null;
            // Including subfolders takes priority over the path check. The path only narrows the
            // API listing, and every returned blob becomes a file.
            if (options.IncludeSubfolders())
            {
                if (options.GetFilesOnly())
                {
                    // In a files-only recursive listing, each blob maps to one file and no folder
                    // items are created.
                    storageItems = result.Blobs.Select (CreateFile).ToArray();
                }
                else
                {
                    storageItems = CreateFilesAndFolders(result.Blobs);
                }
            }
            else if (directoryPath.IsNullOrEmpty())
            {
                storageItems = CreateRootStorageItems(result.Blobs, options.GetFilesOnly());
            }
            else
            {
                storageItems = CreateStorageItems(directoryPath, result.Blobs, options.GetFilesOnly());
            }

            // The bin filter is skipped only when the options equal IncludeDeletedItems exactly, so
            // IncludeDeletedItems combined with other flags still hides items in the bin.
            if (options != GetStorageItemsOptions.IncludeDeletedItems)
            {
                storageItems = storageItems.Where (i => !i.IsInBin).ToArray();
            }

            return storageItems;
        }

        public async Task DeleteItemAsync(StorageItem storageItem)
        {
            // Any item that is not a StorageFolder is cast to StorageFile, so any other
            // StorageItem subtype would throw InvalidCastException here.
            if (storageItem is StorageFolder)
            {
                await mStorageApi.DeleteFolderAsync (((StorageFolder)storageItem).DirectoryPath)
                                 .ConfigureAwait(false);
            }
            else
            {
                await mStorageApi.DeleteFileAsync (((StorageFile)storageItem).FilePath)
                                        .ConfigureAwait(false);

            }
        }

        public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile)
        {
            return mStorageApi.DownloadFileAsync(storageFile.FilePath);
        }

        public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile storageFile, ICompressionService compressionService)
        {
            return mStorageApi.DownloadFileAsync(storageFile.FilePath, compressionService);
        }

        public Task<string> ShareFileAsync(StorageFile storageFile)
        {
            return mStorageApi.ShareFileAsync (storageFile.FilePath);
        }

        public Task UploadFileAsync(WebFilePath filePath, Stream stream)
        {
            return mStorageApi.UploadFileAsync (filePath, stream);
        }

        private StorageFile CreateFile (Blob obj)
        {
            return new StorageFile (obj.FilePath, false, obj.Properties.LastModified, obj.Properties.ContentLength);
        }

        /// <summary>
        /// A folder has no blob of its own to take a time from, so it gets DateTime.MinValue.
        /// </summary>
        private StorageFolder CreateFolder (WebDirectoryPath directoryPath)
        {
            return new StorageFolder (directoryPath, false, DateTime.MinValue);
        }

        private IEnumerable<StorageItem> CreateFilesAndFolders (IEnumerable<Blob> objects)
        {
            var storageItems = new List<StorageItem>();
            var folderPaths = new HashSet<WebDirectoryPath>();

            foreach (var obj in objects)
            {
                var file = CreateFile (obj);
                storageItems.Add (file);

                // HashSet.Add returns false for a directory it has already seen, so each folder is
                // added once, right after the first file found in it. For example, blobs a/x and
                // a/y yield file a/x, folder a, then file a/y.
                if (folderPaths.Add (file.FilePath.DirectoryPath))
                {
                    storageItems.Add (CreateFolder (file.FilePath.DirectoryPath));
                }
            }

            return storageItems;
        }
            
        private IEnumerable<StorageItem> CreateRootStorageItems (IEnumerable<Blob> objects, bool getFilesOnly)
        {
            var storageItems = new List<StorageItem>();
            var folderPaths = new HashSet<WebDirectoryPath>();

            foreach (var obj in objects)
            {
                var directoryPath = obj.FilePath.DirectoryPath;

                // A blob with an empty directory sits at the root, so it is listed as a file.
                if (directoryPath.IsNullOrEmpty())
                {
                    // This adds at most one folder item, whose path is the empty directory. It
                    // appears only when folders are requested and at least one root blob exists.
                    if (!getFilesOnly && folderPaths.Add (directoryPath))
                    {
                        storageItems.Add (CreateFolder (obj.FilePath.DirectoryPath));
                    }

                    storageItems.Add (CreateFile (obj));
                }
                else
                {
                    // For a nested blob, only its top-level folder is listed and the blob itself
                    // is not. For example, a/b/c.txt yields folder a only.
                    var rootFolderPath = directoryPath.Root;

                    if (!getFilesOnly && rootFolderPath != null && folderPaths.Add (rootFolderPath))
                    {
                        storageItems.Add (CreateFolder (rootFolderPath));
                    }
                }
            }

            return storageItems;           
        }
            
        private IEnumerable<StorageItem> CreateStorageItems (WebDirectoryPath directoryPath, IEnumerable<Blob> objects, bool getFilesOnly)
        {
            var storageItems = new List<StorageItem>();
            var folderPaths = new HashSet<WebDirectoryPath>();

            foreach (var obj in objects)
            {
                var objDirectoryPath = obj.FilePath.DirectoryPath;
                // A blob is listed as a file only when its directory equals the requested one
                // exactly; deeper blobs fall through to the folder branch.
                if (objDirectoryPath == directoryPath)
                {
                    storageItems.Add (CreateFile(obj));
                }
                else if (!getFilesOnly)
                {
                    // Walks the blob's directory and each of its ancestors, keeping the one that
                    // is a direct subdirectory of the requested folder. For example, requesting a
                    // with blob a/b/c/d.txt yields folder a/b. If no ancestor qualifies, the blob
                    // adds nothing.
                    foreach (var ancestorPath in objDirectoryPath.AncestorsAndSelf())
                    {
                        if (ancestorPath.IsDirectSubdirectoryOf (directoryPath) && folderPaths.Add (ancestorPath))
                        {
                            storageItems.Add (CreateFolder (ancestorPath));
                        }
                    }
                }
            }

            return storageItems;
        }
    }
}
