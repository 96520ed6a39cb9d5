/*
 * Wraps one directory for the duplicate search, with lazy, cached access to its files, its
 * subdirectories and its parent. Each of these is read from the file system once, on first access,
 * and then kept. IO, access and path-length errors are swallowed, which leaves the cached list
 * empty or partial.
 */
using System.Collections.Generic;
using Connecter.IO;
using Connecter.Model;
using sybelio.IO;

namespace Connecter.Components.DuplicateAssetsFinder
{
    internal class FindDuplicateAssetsDirectoryEnumerator
    {
        readonly IFileSystem mFileSystem;
        readonly IItemsManager mAssetsManager;
        readonly DuplicateAssetsFinderSettings mFinderSettings;

        /// <summary>
        /// The caches are not reset when this is reassigned, so they stay tied to whatever path was
        /// read first.
        /// </summary>
        public DirectoryPath DirectoryPath { get; set; }

        /// <summary>
        /// Null means the files have not been read yet. After a swallowed error this holds an empty
        /// list, so the failed read is never retried.
        /// </summary>
        List<IFileInfo> mFilesCache;
        FindDuplicateAssetsDirectoryEnumerator mParentDirectoryEnumerator;
        public FindDuplicateAssetsDirectoryEnumerator ParentDirectoryEnumerator
        {
            get
            {
                // A root directory has no parent, so null comes back unless a parent was linked
                // explicitly.
                if (mParentDirectoryEnumerator != null ||
                    DirectoryPath.IsRoot)
                {
                    return mParentDirectoryEnumerator;
                }

                // The new parent has its own empty caches and does not hold this instance among
                // its subdirectory enumerators.
                mParentDirectoryEnumerator = 
                    new FindDuplicateAssetsDirectoryEnumerator(mFileSystem, mAssetsManager, mFinderSettings, DirectoryPath.Parent);
                return mParentDirectoryEnumerator;
            }
            // Only SubDirectoriesEnumerators sets this, linking each child back to the enumerator
            // that listed it.
            private set
            {
                mParentDirectoryEnumerator = value;
            }
        }


        List<FindDuplicateAssetsDirectoryEnumerator> mSubDirectoriesEnumerators;
        public IEnumerable<FindDuplicateAssetsDirectoryEnumerator> SubDirectoriesEnumerators
        {
            get
            {
                if (mSubDirectoriesEnumerators != null)
                {
                    return mSubDirectoriesEnumerators;
                }

                // The list is stored before enumeration starts. If enumeration fails partway, the
                // children added so far stay cached, even when the exception is rethrown.
                mSubDirectoriesEnumerators = new List<FindDuplicateAssetsDirectoryEnumerator>();
                try
                {
                    var subDirectories = mFileSystem.EnumerateDirectories(DirectoryPath.FullPath, System.IO.SearchOption.TopDirectoryOnly);
                    foreach (var subDirectoryPath in subDirectories)
                    {
                        var subEnumerator =
                            new FindDuplicateAssetsDirectoryEnumerator(
                                mFileSystem, mAssetsManager, mFinderSettings, subDirectoryPath.ToDirectoryPath());
                        // Linking the child back means walking up from it returns this same
                        // instance and its caches, instead of building a fresh parent.
                        subEnumerator.ParentDirectoryEnumerator = this;
                        mSubDirectoriesEnumerators.Add(subEnumerator);
                    }
                }
                catch (System.Exception ex)
                {
                    if (ex is System.IO.IOException ||
                        ex is System.UnauthorizedAccessException ||
                        ex is System.IO.PathTooLongException)
                    {
                        // Do nothing but ignore this folder. Can't get the files list here.
                    }
                    else
                    {
                        throw;
                    }
                }
                return mSubDirectoriesEnumerators;
            }
        }

        public FindDuplicateAssetsDirectoryEnumerator(
            IFileSystem fileSystem,
            IItemsManager assetsManager, 
            DuplicateAssetsFinderSettings settings,
            DirectoryPath directoryPath)
        {
            mFinderSettings = settings;
            mFileSystem = fileSystem;
            mAssetsManager = assetsManager;
            DirectoryPath = directoryPath;
        }

        /// <summary>
        /// Only the directory's top level is listed, with the pattern "*". Every call returns the
        /// same list instance, so changing it changes the cache.
        /// </summary>
        public List<IFileInfo> EnumerateFiles()
        {
            if (mFilesCache != null)
            {
                return mFilesCache;
            }

            // As with the subdirectory list, the cache is assigned before the read. A later call
            // therefore returns whatever was gathered before an error, even an error that was
            // rethrown.
            mFilesCache = new List<IFileInfo>();

            try
            {
                var files = mFileSystem.EnumerateFileInfos(DirectoryPath.FullPath, "*", System.IO.SearchOption.TopDirectoryOnly);
                mFilesCache.AddRange(files);
            }
            catch (System.Exception ex)
            {
                if (ex is System.IO.IOException ||
                    ex is System.UnauthorizedAccessException ||
                    ex is System.IO.PathTooLongException)
                {
                    // Do nothing but ignore this folder. Can't get the files list here.
                }
                else
                {                 
                    throw;  
                }
            }
            return mFilesCache;
        }
    }
}
