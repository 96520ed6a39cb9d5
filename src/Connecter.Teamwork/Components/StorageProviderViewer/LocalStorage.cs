/*
 * Maps web-style storage paths onto a local directory tree under one root DirectoryPath and serves
 * listing, deletion, download and upload through IStorage. Each incoming web path is resolved
 * against that root by the private GetDirectoryPath and GetFilePath helpers, and each listed entry
 * is turned back into a root-relative web path. Listing runs synchronously inside a thread-pool
 * task, either for one folder or for a whole subtree walked with an explicit stack. The other
 * operations await the injected IFileSystem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Compression;
using Connecter.IO;
using sybelio.IO;


namespace Connecter.Components.StorageProviderViewer
{
    internal class LocalStorage : IStorage
    {
        public string Name => "Local Storage";
        
        /// <summary>
        /// Both dependencies are stored as given; directoryPath is the root that every web path in
        /// this class is resolved beneath.
        /// </summary>
        public LocalStorage(IFileSystem fileSystem, DirectoryPath directoryPath )
        {
            mFileSystem = fileSystem;
            mDirectoryPath = directoryPath;
        }

        public Task<IEnumerable<StorageItem>> GetStorageItemsInFolderAsync( WebDirectoryPath directoryPath, GetStorageItemsOptions options )
        {
            // The enumeration below is synchronous, so it is wrapped in Task.Run; the option
            // methods are also evaluated inside that task.
            return Task.Run( () =>
                             {
                                 if( options.IncludeSubfolders() )
                                 {
                                     return GetItemsFromFoldersAndSubfolders( directoryPath:directoryPath, getFilesOnly:options.GetFilesOnly() );
                                 }
                                 else
                                 {
                                     return GetStorageItemsInFolder( directoryPath:directoryPath, getFilesOnly:options.GetFilesOnly() );
                                 }
                             } );
        }
        
        public async Task DeleteItemAsync( StorageItem storageItem )
        {
            // Folders are checked first and deleted as directories; anything else is treated as a
            // file and resolved through its Path.
            if( storageItem is StorageFolder )
            {
                await mFileSystem.DeleteDirectoryAsync( directoryPath:GetDirectoryPath( ( (StorageFolder)storageItem ).DirectoryPath ) ).ConfigureAwait( continueOnCapturedContext:false );
                return;
            }
            FilePath filePath = GetFilePath( storageItem );
            await mFileSystem.DeleteFileAsync( filePath:filePath ).ConfigureAwait( continueOnCapturedContext:false );
        }
        
        public async Task<DownloadFileContentResult> DownloadFileContentAsync( StorageFile storageFile )
        {
            FilePath filePath = GetFilePath( storageItem: storageFile );
            
            // A missing file yields ContentNotFound instead of a read attempt.
            bool fileExists = await mFileSystem.FileExistsAsync( filePath:filePath ).ConfigureAwait( continueOnCapturedContext:false );
            if( fileExists )
            {
                byte[] content = await mFileSystem.ReadFileBytesAsync( filePath: filePath ).ConfigureAwait( continueOnCapturedContext:false );
                // The raw bytes are returned unchanged; the overload below decompresses them
                // instead.
                byte[] returnedContent = content;
                return DownloadFileContentResult.Successful( returnedContent );
            }
            
            return DownloadFileContentResult.ContentNotFound;
        }

        public async Task<DownloadFileContentResult> DownloadFileContentAsync( StorageFile storageFile, ICompressionService compressionService )
        {
            FilePath filePath = GetFilePath( storageItem: storageFile );
            
            bool fileExists = await mFileSystem.FileExistsAsync( filePath:filePath ).ConfigureAwait( continueOnCapturedContext:false );
            if( fileExists )
            {
                byte[] content = await mFileSystem.ReadFileBytesAsync( filePath: filePath ).ConfigureAwait( continueOnCapturedContext:false );
                // The whole file is read into memory and decompressed in one call before the
                // result is built.
                byte[] returnedContent = await compressionService.DecompressAsync( bytes:content ).ConfigureAwait( continueOnCapturedContext:false );
                return DownloadFileContentResult.Successful( returnedContent );
            }
            
            return DownloadFileContentResult.ContentNotFound;
        }

        public Task<string> ShareFileAsync( StorageFile storageFile )
        {
            return null;
        }
        
        public async Task UploadFileAsync( WebFilePath filePath, Stream stream )
        {
            // The web file path is converted to a resource path so it resolves through the same
            // helper used for storage items.
            FilePath path = GetFilePath( filePath:filePath.ToWebResourcePath() );
            // The parent folder is created first, so an upload can target a folder that does not
            // exist yet.
            await mFileSystem.CreateDirectoryIfNotExistsAsync( directoryPath:path.DirectoryPath ).ConfigureAwait( continueOnCapturedContext:false );
            // FileMode.Create replaces any existing file, and FileShare.Read lets other readers
            // open it during the write; the using block closes the file once the copy ends.
            using( Stream fileStream = mFileSystem.OpenFileStream( path.FullPath, FileMode.Create, FileAccess.Write, FileShare.Read ) )
            {
                // The copy starts at the source stream's current position.
                await stream.CopyToAsync( fileStream ).ConfigureAwait( continueOnCapturedContext:false );
            }
        }
        
        private DirectoryPath GetDirectoryPath( WebDirectoryPath directoryPath )
        {
            return directoryPath.GetDirectoryPath( parent: mDirectoryPath );
        }
        
        private FilePath GetFilePath( StorageItem storageItem )
        {
            return GetFilePath( filePath: storageItem.Path );
        }
        
        private FilePath GetFilePath( WebResourcePath filePath )
        {
            return filePath.GetFilePath( parent: mDirectoryPath );
        }

        /// <summary>
        /// Folders, when requested, are added before files, so a listing is all folders of the
        /// level followed by all files.
        /// </summary>
        private IEnumerable<StorageItem> GetStorageItemsInFolder( WebDirectoryPath directoryPath, Boolean getFilesOnly )
        {
            List<StorageItem> items = new List<StorageItem>();

            if( getFilesOnly == false )
            {
                foreach( IDirectoryInfo directoryInfo in mFileSystem.EnumerateDirectories( path: GetDirectoryPath( directoryPath ).FullPath, searchOption:SearchOption.TopDirectoryOnly ).Select( mFileSystem.GetDirectoryInfo ) )
                {
                    // The entry's absolute name is converted back into a path relative to the
                    // root, so listed items can be passed to the other methods of this class.
                    String childSubPath = mDirectoryPath.GetChildSubPath( directoryInfo.FullName.ToDirectoryPath() );
                    String child        = childSubPath.ToWebResourcePath();
                    // The creation time is what is reported as the date.
                    items.Add( new StorageFolder( new WebDirectoryPath( child ), isInBin:false, createdAt:directoryInfo.CreationTime ) );
                }
            }

            foreach( IFileInfo fileInfo in mFileSystem.EnumerateFileInfos( directoryPath: GetDirectoryPath( directoryPath ).FullPath, searchPattern:"*", searchOption:SearchOption.TopDirectoryOnly ) )
            {
                String childSubPath = mDirectoryPath.GetChildSubPath( fileInfo.FullName.ToDirectoryPath() );
                String child        = childSubPath.ToWebResourcePath();
                // Files also carry their Length in bytes, which folders do not.
                items.Add( new StorageFile( new WebFilePath( child ), isInBin:false, createdAt:fileInfo.CreationTime, fileInfo.Length ) );
            }
            return items;
        }
        
        /// <summary>
        /// Depth-first walk with an explicit stack, so deep trees need no recursion; the starting
        /// folder itself is never added. Example: root holds folder A and file y, and A holds file
        /// x. Popping root yields A (pushed, and added unless files only) and y; popping A yields
        /// x. The result is [A, y, x], or [y, x] when getFilesOnly is true.
        /// </summary>
        private IEnumerable<StorageItem> GetItemsFromFoldersAndSubfolders( WebDirectoryPath directoryPath, Boolean getFilesOnly )
        {
            List<StorageItem>    items  = new List<StorageItem>();
            Stack<WebDirectoryPath> pathStack = new Stack<WebDirectoryPath>();
            pathStack.Push( item: directoryPath );
            while( pathStack.Count > 0 )
            {
                WebDirectoryPath directory                   = pathStack.Pop();
                // Folders are always fetched here, even when getFilesOnly is true, because they
                // are needed to continue the walk; the flag only decides whether they are added to
                // the output.
                IEnumerable<StorageItem> directoryImportItem = GetStorageItemsInFolder( directoryPath: directory, getFilesOnly: false );
                foreach( StorageItem item in directoryImportItem )
                {
                    if( item is StorageFile )
                    {
                        StorageFile file = (StorageFile)item;
                        items.Add( item: file );
                    }
                    else if( item is StorageFolder )
                    {
                        pathStack.Push( item: ( (StorageFolder)item ).DirectoryPath );
                        if( getFilesOnly == false )
                        {
                            items.Add( item: item );
                        }
                    }
                }
            }
            return items;
        }
        
        /// <summary>
        /// File system used for every read, write, delete and enumeration.
        /// </summary>
        private readonly IFileSystem mFileSystem;
        /// <summary>
        /// Root directory that every web path is resolved beneath and that listed paths are made
        /// relative to.
        /// </summary>
        private readonly DirectoryPath mDirectoryPath;
    }
}
