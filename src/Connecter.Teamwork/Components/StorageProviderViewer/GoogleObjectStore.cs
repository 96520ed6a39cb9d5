/*
 * Adapts a Google object storage API to the IStorage interface. Deletes, downloads, sharing and
 * uploads pass straight through to the API. Listing fetches the objects for a directory once, then
 * builds storage items in one of three ways: a flat list when subfolders are included, a root
 * view, or a view of one nested directory. Folders are never read from the store; they are built
 * from the directory parts of file paths, so a directory appears only if some listed object lies
 * under it, and its date is always DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.IO;
using Connecter.Teamwork.Components.VersionControlSystem.Google.ObjectStorage;

namespace Connecter.Components.StorageProviderViewer
{
    class GoogleObjectStore : IStorage
    {
        private readonly GoogleObjectStorageApi mStorageApi;

        public string Name => "Google Object Store";

        public GoogleObjectStore(GoogleObjectStorageApi storageApi)
        {
            mStorageApi = storageApi;
        }

        public async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath, GetStorageItemsOptions options)
        {
            ListObjectsResult result = await mStorageApi.ListObjectsAsync(directoryPath).ConfigureAwait(false);

            // Only the subfolder case gets the flat list; both other branches build just the
            // requested level from the same listing.
            if (options.IncludeSubfolders())
            {
                return options.GetFilesOnly()
                    ? result.Items.Select(o => CreateFile(o)).ToArray()
                    : CreateFilesAndFolders(result.Items);
            }

            return directoryPath.IsNullOrEmpty()
                ? CreateRootStorageItems(result.Items, options.GetFilesOnly())
                : CreateStorageItems(directoryPath, result.Items, options.GetFilesOnly());
        }

        public async Task DeleteItemAsync(StorageItem storageItem)
        {
            // Any item that is not a StorageFolder is cast to StorageFile, so other item types end
            // in an InvalidCastException.
            if (storageItem is StorageFolder)
                await mStorageApi.DeleteFolderAsync(((StorageFolder)storageItem).DirectoryPath).ConfigureAwait(false);
            else
                await mStorageApi.DeleteFileAsync(((StorageFile)storageItem).FilePath).ConfigureAwait(false);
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
            return mStorageApi.ShareFileAsync(storageFile.FilePath);
        }

        public Task UploadFileAsync(WebFilePath filePath, Stream stream)
        {
            return mStorageApi.UploadFileAsync(filePath, stream);
        }

        private StorageFile CreateFile(StoreObject obj)
        {
            return new StorageFile(obj.FilePath, false, obj.Updated, obj.Size);
        }

        private StorageFolder CreateFolder(WebDirectoryPath directoryPath)
        {
            // A folder built from file paths has no timestamp of its own, so it gets the minimum
            // date.
            return new StorageFolder(directoryPath, false, DateTime.MinValue);
        }

        private IEnumerable<StorageItem> CreateFilesAndFolders(IEnumerable<StoreObject> objects)
        {
            List<StorageItem> items = new List<StorageItem>();
            // The set makes each distinct directory yield one folder item, placed right after the
            // first file found in it. For objects a/x, a/y and b/z the result is file a/x, folder
            // a, file a/y, file b/z, folder b.
            HashSet<WebDirectoryPath> folders = new HashSet<WebDirectoryPath>();

			foreach (StoreObject obj in objects)
			{
                StorageFile file = CreateFile(obj);
                items.Add(file);

                if (folders.Add(file.FilePath.DirectoryPath))
                {
                    items.Add(CreateFolder(file.FilePath.DirectoryPath));
                }
            }

            return items;
        }

        private IEnumerable<StorageItem> CreateRootStorageItems(IEnumerable<StoreObject> objects, bool getFilesOnly)
        {
            List<StorageItem> items = new List<StorageItem>();
            HashSet<WebDirectoryPath> folders = new HashSet<WebDirectoryPath>();

            foreach (StoreObject obj in objects)
            {
                WebDirectoryPath directoryPath = obj.FilePath.DirectoryPath;
                // Objects with an empty directory sit at the root and are returned as files.
                if (directoryPath.IsNullOrEmpty())
                {
                    if (!getFilesOnly && folders.Add(directoryPath))
                    {
                        items.Add(CreateFolder(obj.FilePath.DirectoryPath));
                    }

                    items.Add(CreateFile(obj));
                }
                else
                {
                    // A nested object adds no file here. It adds its directory's Root as a folder,
                    // if Root is not null and is not already in the set.
                    WebDirectoryPath rootDirectoryPath = directoryPath.Root;
                    if (!getFilesOnly && rootDirectoryPath != null && folders.Add(rootDirectoryPath))
                    {
                        items.Add(CreateFolder(rootDirectoryPath));
                    }
                }
            }

            return items;
        }

        private IEnumerable<StorageItem> CreateStorageItems(WebDirectoryPath directoryPath, IEnumerable<StoreObject> objects, bool getFilesOnly)
        {
            List<StorageItem> items = new List<StorageItem>();
            HashSet<WebDirectoryPath> folders = new HashSet<WebDirectoryPath>();

            foreach (StoreObject obj in objects)
            {
                WebDirectoryPath objDirectoryPath = obj.FilePath.DirectoryPath;
                // A file is listed only when its directory equals the requested one exactly;
                // deeper files only add folders.
                if (objDirectoryPath == directoryPath)
                {
                    items.Add(new StorageFile(obj.FilePath, false, obj.Updated, obj.Size));
                }
                else if (!getFilesOnly)
                {
                    // The object's directory and each of its ancestors are checked. Only those
                    // that are direct subdirectories of the requested directory become folders,
                    // once each. For example, listing a with object a/b/c/f.txt adds the single
                    // folder a/b.
                    foreach (WebDirectoryPath ancestorPath in objDirectoryPath.AncestorsAndSelf())
                    {
                        if (ancestorPath.IsDirectSubdirectoryOf(directoryPath) && folders.Add(ancestorPath))
                        {
                            items.Add(new StorageFolder(ancestorPath, false, DateTime.MinValue));
                        }
                    }
                }
            }

            return items;
        }
    }
}
