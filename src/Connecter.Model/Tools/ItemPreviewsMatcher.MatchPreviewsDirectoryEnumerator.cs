using Connecter.IO;
using Connecter.Model.BusinessObjects;
using Connecter.Tools;
using sybelio;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.Model.Tools
{
    /// <summary>
    /// Wraps one directory for preview matching; parent and subdirectory enumerators are built
    /// lazily and cached, so a tree walk creates each node at most once per path chain.
    /// </summary>
    internal class MatchPreviewsDirectoryEnumerator
    {
        #region Constants

        /// <summary>
        /// Captures trailing digits with leading zeros skipped. For "chair_007" the match is "007"
        /// and group 1 is "7", giving version 7 and the stem "chair_".
        /// </summary>
        private const string FileVersionMatchPattern= @"0*(\d+)\z";

        #endregion

        #region Fields

        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IItemPreviewsMatchSettings mMatchSettings;

        private readonly FilesFilter mItemsFilter;
        private readonly FilesFilter mImagesFilter;

        /// <summary>
        /// Filled on the first call and reused afterwards, so changes on disk after that call are
        /// not seen.
        /// </summary>
        private List<FilePath> mImageFilesCache;

        private MatchPreviewsDirectoryEnumerator mParentDirectoryEnumerator;
        private List<MatchPreviewsDirectoryEnumerator> mSubDirectoriesEnumerators;

        #endregion

        #region Properties

        public DirectoryPath DirectoryPath { get; private set; }
        public MatchPreviewsDirectoryEnumerator ParentDirectoryEnumerator
        {
            get
            {
                // Only create a new enumerator object if we have never accessed the parent directory enumerator
                if(this.mParentDirectoryEnumerator==null && !this.DirectoryPath.IsRoot)
                {
                    this.mParentDirectoryEnumerator= new MatchPreviewsDirectoryEnumerator(this.mFileSystem, this.mItemsManager, this.mItemPreviewsManager, this.mMatchSettings, this.DirectoryPath.Parent);
                }
                return this.mParentDirectoryEnumerator;
            }
            private set
            {
                this.mParentDirectoryEnumerator= value;
            }
        }

        public IEnumerable<MatchPreviewsDirectoryEnumerator> SubdirectoriesEnumerators
        {
            get
            {
                // Only create the enumerator objects if we have never accessed the subdirectories enumerators
                if(this.mSubDirectoriesEnumerators==null)
                {
                    this.mSubDirectoriesEnumerators= new List<MatchPreviewsDirectoryEnumerator>();
                    try
                    {
                        var enumeratedSubdirectories= this.mFileSystem.EnumerateDirectories(this.DirectoryPath.FullPath, System.IO.SearchOption.TopDirectoryOnly);
                        foreach(var subDirectoryPath in enumeratedSubdirectories)
                        {
                            var subdirectoryEnumerator= new MatchPreviewsDirectoryEnumerator(this.mFileSystem, this.mItemsManager, this.mItemPreviewsManager, this.mMatchSettings, subDirectoryPath.ToDirectoryPath());
                            // Links the child back to this instance so walking up never builds a
                            // second enumerator for this directory.
                            subdirectoryEnumerator.ParentDirectoryEnumerator= this;
                            this.mSubDirectoriesEnumerators.Add(subdirectoryEnumerator);
                        }
                    }
                    catch(Exception e)
                    {
                        // An inaccessible directory leaves the list empty or partly filled, and
                        // that result is cached; any other exception propagates.
                        if(e is System.IO.IOException || e is UnauthorizedAccessException || e is System.IO.PathTooLongException)
                        {
                            // Cannot access one or more of the files in the directory.
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                return this.mSubDirectoriesEnumerators;
            }
        }

        #endregion

        #region Public Methods

        public MatchPreviewsDirectoryEnumerator(IFileSystem fileSystem, IItemsManager itemsManager, IItemPreviewsManager itemPreviewsManager, IItemPreviewsMatchSettings settings, DirectoryPath directoryPath)
        {
            this.mMatchSettings= settings;
            this.mFileSystem= fileSystem;
            this.mItemsManager= itemsManager;
            this.mItemPreviewsManager= itemPreviewsManager;
            this.DirectoryPath= directoryPath;

            // AddExtensionToFilter returns the filter to keep, so each result is assigned back.
            this.mItemsFilter= new FilesFilter();
            foreach(var extension in this.mMatchSettings.ItemsFileFormats)
            {
                this.mItemsFilter= this.mItemsFilter.AddExtensionToFilter(extension);
            }

            this.mImagesFilter= new FilesFilter();
            foreach(var extension in this.mMatchSettings.ImagesFileFormats)
            {
                this.mImagesFilter= this.mImagesFilter.AddExtensionToFilter(extension);
            }
        }

        public IEnumerable<FilePath> EnumerateImageFiles()
        {
            if(this.mImageFilesCache==null)
            {
                this.mImageFilesCache= new List<FilePath>();
                try
                {
                    var fileInfoList= this.mFileSystem.EnumerateFileInfos(this.DirectoryPath.FullPath, this.mImagesFilter, false, System.IO.SearchOption.TopDirectoryOnly);
                    if(this.mMatchSettings.IncludeLatestVersionImagesOnly)
                    {
                        fileInfoList= this.GetLatestVersionedFiles(fileInfoList);
                    }
                    foreach(var fileInfo in fileInfoList)
                    {
                        this.mImageFilesCache.Add(fileInfo.FullName.ToFilePath());
                    }
                }
                catch (Exception e)
                {
                    // On access errors the cache keeps whatever was added before the failure and
                    // is not retried.
                    if(e is System.IO.IOException || e is UnauthorizedAccessException || e is System.IO.PathTooLongException)
                    {
                        // Cannot access one or more of the files in the directory.
                    }
                    else
                    {
                        throw;
                    }
                }
            }
            return this.mImageFilesCache;
        }

        /// <summary>
        /// With subfolders on, directories are visited breadth first, so all items of a level reach
        /// the handler before those of the next level.
        /// </summary>
        public async Task EnumerateItemsAsync(CancellationToken cancellation, Action<IBaseItem, MatchPreviewsDirectoryEnumerator> handler)
        {
            if(this.mMatchSettings.IncludeSubrepositories)
            {
                // Recurse across subdirectories
                // Breadth First Search
                var enumQueue= new Queue<MatchPreviewsDirectoryEnumerator>();
                enumQueue.Enqueue(this);
                while(enumQueue.IsNotEmpty())
                {
                    var enumerator= enumQueue.Dequeue();
                    await enumerator.EnumerateItemsFromDirectoryOnlyAsync(cancellation, handler).ConfigureAwait(false);
                    // Subdirectories are listed only after the directory's own items are done.
                    enumQueue.EnqueueRange(enumerator.SubdirectoriesEnumerators);
                }
            }
            else
            {
                // Do a direcotry only enumeration
                await this.EnumerateItemsFromDirectoryOnlyAsync(cancellation, handler).ConfigureAwait(false);
            }
        }

        #endregion

        #region Private Methods

        private async Task EnumerateItemsFromDirectoryOnlyAsync(CancellationToken cancellation, Action<IBaseItem, MatchPreviewsDirectoryEnumerator> handler)
        {
            try
            {
                var fileInfoList= this.mFileSystem.EnumerateFileInfos(this.DirectoryPath.FullPath, this.mItemsFilter, false, System.IO.SearchOption.TopDirectoryOnly);
                if(this.mMatchSettings.IncludeLatestVersionItemsOnly)
                {
                    fileInfoList= this.GetLatestVersionedFiles(fileInfoList);
                }
                foreach(var fileInfo in fileInfoList)
                {
                    // Check for cancellation request.
                    // This is should be consulted between long operations as well, where desired.
                    cancellation.ThrowIfCancellationRequested();

                    // Check whether we should include the given file
                    if(this.ShouldIncludeFile(fileInfo))
                    {
                        // Create the BIM object which will receive the preview
                        var item= this.mItemsManager.GetItemFor(fileInfo);

                        // Ensure we have preview spaces available.
                        if(item.IsCatalogued && item.PreviewsState.HasFlag(ItemPreviewsState.PreviewsUnavailable)==false)
                        {
                            // Loading uses CancellationToken.None, so a started load runs to
                            // completion even after cancellation is requested.
                            await this.mItemPreviewsManager.LoadItemPreviewsAsync(item, System.Threading.CancellationToken.None).ConfigureAwait(false);
                        }

                        // Check whether we should include BIM item or only contribute to the image cache.
                        if(this.mMatchSettings.ExistingPreviewsMode!=ExistingPreviewsMode.SkipExisting || item.CustomPreviewsCount<=0)
                        {
                            handler(item, this);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An I/O or access failure ends this directory silently; items already handed to
                // the handler stay handled.
                if(e is System.IO.IOException || e is UnauthorizedAccessException || e is System.IO.PathTooLongException)
                {
                    // Cannot access one or more of the files in the directory.
                }
                else
                {
                    throw;
                }
            }
        }

        private class FileVersionData
        {
            public long Version { get; set; }
            public IFileInfo FileInfo { get; set; }

            /// <summary>
            /// Version -1 marks an unversioned file, lower than any parsed version.
            /// </summary>
            public FileVersionData(IFileInfo fileInfo)
                : this(fileInfo, -1)
            { }

            public FileVersionData(IFileInfo fileInfo, long version)
            {
                this.FileInfo= fileInfo;
                this.Version= version;
            }
        }

        /// <summary>
        /// Keeps, for each stem (compared case-insensitively), only the highest-versioned file per
        /// extension. Given "a_1.png", "a_3.png" and "a_2.png", only "a_3.png" remains.
        /// </summary>
        private IEnumerable<IFileInfo> GetLatestVersionedFiles(IEnumerable<IFileInfo> fileInfoList)
        {
            var foundLatestVersionMap= new DictionaryOfList<string, FileVersionData>(StringComparer.OrdinalIgnoreCase, false);
            foreach(var fileInfo in fileInfoList)
            {
                // The Version of the file, extracted from the filename.
                // Version -1 denotes the unversioned file
                long version= -1;

                // The filename without any version string at the end, if any.
                // This is used in the Dictionary as the lookup Key.
                string unversionedFilename;

                // Extract the filename with and without the extension.
                var filenameWithoutExtension= System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);

                // Determine whether the file name ends with a version number
                var versionMatch= Regex.Match(filenameWithoutExtension, FileVersionMatchPattern);
                if(versionMatch.Success)
                {
                    // The file has a version tag at the end.
                    // Extract the version number...
                    var versionString= versionMatch.Result("$1");
                    try
                    {
                        // A digit string too long for a long is treated as the largest version, so
                        // such files win every comparison.
                        version= long.Parse(versionString);
                    }
                    catch(OverflowException)
                    {
                        // Version number is larger than a long can contain.
                        version= long.MaxValue;
                    }

                    // ...and then extract the filename without the "_version" tag.
                    unversionedFilename= filenameWithoutExtension.Remove(filenameWithoutExtension.Length-versionMatch.Value.Length);

                    // If we found a previous version, keep that one only
                    List<FileVersionData> possibleHigherVersions;
                    // When the stem already exists, a versioned file only replaces entries of the
                    // same extension with a lower version; a new extension under a known stem is
                    // added.
                    if(foundLatestVersionMap.TryGetValue(unversionedFilename, out possibleHigherVersions))
                    {
                        bool extensionFound= false;
                        foreach(var highestVersionFile in possibleHigherVersions)
                        {
                            extensionFound|= highestVersionFile.FileInfo.Extension.ExactMatchNoCase(fileInfo.Extension);
                            if(highestVersionFile.Version<version)
                            {
                                if(highestVersionFile.FileInfo.Extension.ExactMatchNoCase(fileInfo.Extension))
                                {
                                    highestVersionFile.FileInfo= fileInfo;
                                    highestVersionFile.Version= version;
                                }
                            }
                        }
                        // Skips AddOrUpdate so a lower or equal version never adds a second entry
                        // for the stem and extension.
                        if(extensionFound)
                            continue;
                    }
                }
                else
                {
                    // This item is unversioned
                    unversionedFilename= filenameWithoutExtension;
                }

                // Save the version in the found map.
                foundLatestVersionMap.AddOrUpdate(unversionedFilename, new FileVersionData(fileInfo, version));
            }

            // Materialised so callers see a fixed result rather than re-running the grouping.
            return foundLatestVersionMap.Values.SelectMany(l => l).Select(fileData => fileData.FileInfo).ToArray();
        }

        /// <summary>
        /// An empty include pattern admits every file; an empty exclude pattern rejects none.
        /// Exclusion wins when both match.
        /// </summary>
        private bool ShouldIncludeFile(IFileInfo fileInfo)
        {
            var includeMatchPattern= this.mMatchSettings.ItemsMatchPattern;
            var excludeMatchPattern= this.mMatchSettings.ItemsExcludePattern;

            var path= fileInfo.FullName.ToFilePath();
            var includeMatch= includeMatchPattern.IsEmpty || includeMatchPattern.IsMatch(path);
            var excludeMatch= excludeMatchPattern.IsEmpty==false && excludeMatchPattern.IsMatch(path);
            return
                includeMatch &&
                !excludeMatch;
        }

        #endregion
    }
}
