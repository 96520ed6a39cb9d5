/*
 * Turns the flat object list from an AmazonS3Api listing into the files and folders that a storage
 * viewer shows, and passes deletes, shares, uploads and downloads straight to that API. Folders
 * are never listed as such; they are built from the directory parts of object paths, and a HashSet
 * in each builder keeps a folder from appearing twice. The listing is filtered one of three ways:
 * flattened when subfolders are included, top level for an empty path, and direct children for any
 * other path.
 */
using Connecter.Teamwork.Components.VersionControlSystem.AmazonS3;
using Connecter.Compression;
using Connecter.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Teamwork;

namespace Connecter.Components.StorageProviderViewer
{
    class AmazonS3Storage : IStorage
    {
        readonly AmazonS3Api mStorageApi;

        public string Name => "Amazon S3";

        public AmazonS3Storage(AmazonS3Api stoageApi)
        {
            this.mStorageApi = stoageApi;
        }

        public async Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync(WebDirectoryPath directoryPath, GetStorageItemsOptions options)
        {
			var resources = await mStorageApi.ListObjectsAsync(directoryPath).ConfigureAwait(false);

			// With subfolders included, every listed object becomes a file; folders are added only
			// when files-only is off.
			if (options.IncludeSubfolders())
			{
				if (options.GetFilesOnly())
				{
					return resources.Select(o => CreateFile(o)).ToArray();
				}

				return CreateFilesAndFolders(resources);
			}

			if (directoryPath.IsNullOrEmpty())
			{
				return CreateRootStorageItems(resources, options.GetFilesOnly());
			}

			return CreateStorageItems(directoryPath, resources, options.GetFilesOnly());
	    }

	    /// <summary>
	    /// Items that are neither a folder nor a file are ignored without error.
	    /// </summary>
	    public async Task DeleteItemAsync(StorageItem storageItem)
	    {
		    if (storageItem is StorageFolder)
		    {
			    await mStorageApi.DeleteFolderAsync(((StorageFolder)storageItem).DirectoryPath).ConfigureAwait(false);
		    }
		    else if (storageItem is StorageFile)
		    {
			    await mStorageApi.DeleteFileAsync(((StorageFile) storageItem).FilePath).ConfigureAwait(false);
		    }
	    }

		public Task<string> ShareFileAsync(StorageFile storageFile)
        {
            return mStorageApi.ShareFileAsync(storageFile.FilePath);
        }

		public Task UploadFileAsync(WebFilePath filePath, Stream stream)
        {
            return mStorageApi.UploadFileAsync(filePath, stream);
        }

		public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile file)
        {
            return mStorageApi.DownloadFileAsync(file.FilePath);
        }

		public Task<DownloadFileContentResult> DownloadFileContentAsync(StorageFile file, ICompressionService compressionService)
        {
            return mStorageApi.DownloadFileAsync(file.FilePath, compressionService);
        }

		StorageFile CreateFile(AmazonS3Object obj)
		{
			return new StorageFile(obj.FilePath,false,obj.LastModified,obj.Size);
		}

		/// <summary>
		/// Folders come only from object paths here, so they carry DateTime.MinValue instead of a
		/// real modification time.
		/// </summary>
		StorageFolder CreateFolder(WebDirectoryPath directoryPath)
	    {
		    return new StorageFolder(directoryPath, false, DateTime.MinValue);
	    }

		IEnumerable<StorageItem> CreateFilesAndFolders(IEnumerable<AmazonS3Object> objects)
		{
			var storageItems = new List<StorageItem>();
			var folders = new HashSet<WebDirectoryPath>();

			foreach (var o in objects)
			{
				var file = CreateFile(o);
				storageItems.Add(file);
				// HashSet.Add returns false for a directory already seen, so each folder follows
				// the first file found in it: a/x, a/y, b/z yields a/x, folder a, a/y, b/z, folder
				// b.
				if (folders.Add(file.FilePath.DirectoryPath))
				{
					storageItems.Add(CreateFolder(file.FilePath.DirectoryPath));
				}
			}

			return storageItems;
		}

		IEnumerable<StorageItem> CreateRootStorageItems(IEnumerable<AmazonS3Object> objects, bool getFilesOnly)
		{
			var storageItems = new List<StorageItem>();
			var folders = new HashSet<WebDirectoryPath>();

			foreach (var o in objects)
			{
				var directoryPath = o.FilePath.DirectoryPath;

				if (directoryPath.IsNullOrEmpty())
				{
					if (!getFilesOnly && folders.Add(directoryPath))
					{
						storageItems.Add(CreateFolder(o.FilePath.DirectoryPath));
					}
					storageItems.Add(CreateFile(o));
				}
				else
				{
					// Objects in nested folders show only their top-level folder at the root; the
					// files themselves stay hidden.
					var root = directoryPath.Root;

					if (!getFilesOnly && root != null && folders.Add(root))
					{
						storageItems.Add(CreateFolder(root));
					}
				}
			}

			return storageItems;
		}

		IEnumerable<StorageItem> CreateStorageItems(WebDirectoryPath directoryPath,IEnumerable<AmazonS3Object> objects, bool getFilesOnly)
		{
			var storageItems = new List<StorageItem>();
			var folders = new HashSet<WebDirectoryPath>();

			foreach (var o in objects)
			{
				var dirctorypath = o.FilePath.DirectoryPath;

				// Only objects directly inside the requested folder become files; deeper objects
				// contribute folders.
				if (dirctorypath == directoryPath)
				{
					storageItems.Add(CreateFile(o));
				}
				else if (!getFilesOnly)
				{
					// For a listing of docs, the object docs/img/raw/p.png walks docs/img/raw,
					// docs/img and docs, and only docs/img, the direct child of docs, is added as
					// a folder.
					foreach (var folderDirectpath in dirctorypath.AncestorsAndSelf())
					{
						if (folderDirectpath.IsDirectSubdirectoryOf(directoryPath) && folders.Add(folderDirectpath))
						{
							storageItems.Add(CreateFolder(folderDirectpath));
						}
					}
				}
			}

			return storageItems;
		}
    }
}
