namespace Connecter.Components.AutoAssignPreviews
{
    #region -   Using   -

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;
    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using sybelio.IO;

    #endregion

    /// <summary>
    /// Provides an aggregator class for files system directory enumeration and
    /// previews matching.
    /// </summary>
    /// <remarks>
    /// This class wraps a directory path and a directory file system enumerator
    /// (<see cref="IFileSystem"/>) instance to provide access to sub directories,
    /// parent directories, and any <see cref="BaseItem"/> instances in the
    /// directory.
    /// 
    /// This class also contains all of the logic for matching and associating images
    /// found in the directory to items found in the directory and its
    /// sub-directories if this is configured in the settings. A preview can only be
    /// assigned to one item so the matching sub-directory enumerators are cached
    /// to any instances of this class that represent a sub-directory.
    /// </remarks>
    internal class MatchPreviewsDirectoryEnumerator
    {
        #region -   Constants, Fields, Properties   -

        // A regular expression pattern to identify files that have a version extension component defined in
        // their file name
        private const string FileVersionMatchPattern = @"0*(\d+)\z";

        // The file system referenced by this directory enumerator
        private readonly IFileSystem mFileSystem;

        // A reference to the items manager
        private readonly IItemsManager mItemsManager;

        // A reference to the item previews manager
        private readonly IItemPreviewsManager mItemPreviewsManager;

        // The current previews match settings
        private readonly IItemPreviewsMatchSettings mMatchSettings;

        // The filter to use when enumerating files to match as item files when
        // searching for target previews for each directory
        private readonly FilesFilter mItemsFilter;

        // A filter for image files which can be used as item preview files
        private readonly FilesFilter mImagesFilter;

        // The cache for image files found in the current directory
        private List<FilePath> mImageFilesCache;

        // A cache variable for storing the parent enumerator, if needed
        private MatchPreviewsDirectoryEnumerator mParentDirectoryEnumerator;

        // A cache variable for storing the sub-directories enumerators, if needed
        private List<MatchPreviewsDirectoryEnumerator> mSubDirectoriesEnumerators;

        /// <summary>
        /// Gets the path of the directory associated with this instance.
        /// </summary>
        /// <value>
        /// A <see cref="DirectoryPath"/> instance representing the path of the
        /// associated directory.
        /// </value>
        public DirectoryPath DirectoryPath { get; private set; }

        /// <summary>
        /// Gets a <see cref="MatchPreviewsDirectoryEnumerator"/> instance
        /// representing the parent directory of this wrapper's represented directory.
        /// </summary>
        /// <value>
        /// A <see cref="MatchPreviewsDirectoryEnumerator"/> instance representing
        /// the parent directory of the represented directory. Will be
        /// <see langword="null"/> if the current directory is the root of the
        /// current file system represented by <see cref="IFileSystem"/>.
        /// </value>
        public MatchPreviewsDirectoryEnumerator ParentDirectoryEnumerator
        {
            get
            {
                // Root directories have no parent, so this stays null for them; for other
                // directories the parent is built on first use and then reused.
                if (this.mParentDirectoryEnumerator == null && !this.DirectoryPath.IsRoot)
                {
                    this.mParentDirectoryEnumerator = new MatchPreviewsDirectoryEnumerator(
                        this.mFileSystem, this.mItemsManager, this.mItemPreviewsManager,
                        this.mMatchSettings, this.DirectoryPath.Parent);
                }

                return this.mParentDirectoryEnumerator;
            }

            private set { this.mParentDirectoryEnumerator = value; }
        }

        /// <summary>
        /// Gets a collection of <see cref="MatchPreviewsDirectoryEnumerator"/>
        /// instances representing the sub-directories of the directory represented
        /// by this enumerator.
        /// </summary>
        /// <returns>
        /// An enumenrable instance containing all of the sub-directories found
        /// withing the directory represented by this wrapper using the
        /// <see cref="SearchOption.TopDirectoryOnly"/> search option.
        /// </returns>
        /// <remarks>
        /// The sub-directories are only enumerated the first time this
        /// property's getter is called as it is really important to save
        /// processing time and maintain previews matching batch performace.
        /// </remarks>
        public IEnumerable<MatchPreviewsDirectoryEnumerator> SubdirectoriesEnumerators
        {
            get
            {
                if (this.mSubDirectoriesEnumerators == null)
                {
                    // The list is assigned before enumerating, so after an access error any
                    // subdirectories already added are kept and cached, and the listing is not
                    // retried.
                    this.mSubDirectoriesEnumerators = new List<MatchPreviewsDirectoryEnumerator>();

                    try
                    {
                        IEnumerable<string> subdirectories = this.mFileSystem.EnumerateDirectories(
                            this.DirectoryPath.FullPath, SearchOption.TopDirectoryOnly);

                        foreach (string subdir in subdirectories)
                        {
                            var subdirEnumerator = new MatchPreviewsDirectoryEnumerator(
                                this.mFileSystem, this.mItemsManager, this.mItemPreviewsManager,
                                this.mMatchSettings, subdir.ToDirectoryPath())
                            {
                                ParentDirectoryEnumerator = this
                            };

                            this.mSubDirectoriesEnumerators.Add(subdirEnumerator);
                        }
                    }
                    catch (Exception ex)
                    {
                        // IEnumerable may throw exceptions when iterated over if permission are insufficient
                        if (ex is IOException || ex is UnauthorizedAccessException || ex is PathTooLongException)
                        {
                            // If this happens just return an emenrable containing _any_ previously added sub-directories.
                            // This may mean an _empty_ collection to indicate that we could not update subdirs durign
                            // this lookup.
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

        #region -   Nested Types  -

        /// <summary>
        /// Version -1 marks a file whose name has no trailing digits; a parsed version is always 0
        /// or more, so any numbered file compares higher.
        /// </summary>
        private class FileVersionData
        {
            public long Version { get; set; }

            public IFileInfo FileInfo { get; set; }

            public FileVersionData(IFileInfo fileInfo) : this(fileInfo, -1)
            {
            }

            public FileVersionData(IFileInfo fileInfo, long version)
            {
                this.FileInfo = fileInfo;
                this.Version = version;
            }
        }

        #endregion

        #region -   Constructor   -

        /// <summary>
        /// Initializes a new instance of the <see cref="MatchPreviewsDirectoryEnumerator"/> class.
        /// </summary>
        /// <param name="fileSystem">An interface that represents the current file system and is used to enumerate directories and files.</param>
        /// <param name="itemsManager">The items manager used to lookup items for this directory and sub directories.</param>
        /// <param name="itemPreviewsManager">The item previews manager used to load existing previews of particular item.</param>
        /// <param name="settings">An interface containing the criterion for matching preview images to the items found in each directory being searched.</param>
        /// <param name="directoryPath">The directory associated with this enumerator.</param>
        public MatchPreviewsDirectoryEnumerator(
            IFileSystem fileSystem,
            IItemsManager itemsManager,
            IItemPreviewsManager itemPreviewsManager,
            IItemPreviewsMatchSettings settings,
            DirectoryPath directoryPath)
        {
            this.mMatchSettings = settings;
            this.mFileSystem = fileSystem;
            this.mItemsManager = itemsManager;
            this.mItemPreviewsManager = itemPreviewsManager;
            this.DirectoryPath = directoryPath;

            // Create the search filters which are used to enumerate items and preview files in
            // the directories.
            this.mItemsFilter = new FilesFilter();
            // AddExtensionToFilter returns a filter, and the result is assigned back each time;
            // the same is done for the image filter.
            foreach (string ext in this.mMatchSettings.ItemsFileFormats)
            {
                this.mItemsFilter = this.mItemsFilter.AddExtensionToFilter(ext);
            }

            this.mImagesFilter = new FilesFilter();
            foreach (string ext in this.mMatchSettings.ImagesFileFormats)
            {
                this.mImagesFilter = this.mImagesFilter.AddExtensionToFilter(ext);
            }
        }

        #endregion

        #region -   Instance Methods   -

        /// <summary>
        /// Enumerates the image file paths in the directory represented by this
        /// instance using the configured image file format filter criteria.
        /// </summary>
        /// <returns>
        /// A collection of instances of <see cref="FilePath"/> representing image
        /// file paths which match the criteria specified in the directory
        /// enumerator's passed in <see cref="IItemPreviewsMatchSettings"/>
        /// instance during construction.
        /// </returns>
        public IEnumerable<FilePath> EnumerateImageFiles()
        {
            if (this.mImageFilesCache == null)
            {
                // The cache is assigned before the scan, so a scan that fails with an IO error
                // stays cached, empty or partly filled, for the life of this instance.
                this.mImageFilesCache = new List<FilePath>();

                try
                {
                    IEnumerable<IFileInfo> files = this.mFileSystem.EnumerateFileInfos(
                        this.DirectoryPath.FullPath, this.mImagesFilter, false, SearchOption.TopDirectoryOnly);

                    // If the settings specify to use a file naming convention where preview
                    // versions are contained in the file's extension we need to get rid of all 
                    // versions other than the most recent version of each preview found 
                    if (this.mMatchSettings.IncludeLatestVersionImagesOnly)
                    {
                        // This is applied to images under a different setting from the item
                        // filter, so the two can be on or off independently.
                        files = this.GetLatestVersionedFiles(files);
                    }

                    foreach (IFileInfo file in files)
                    {
                        this.mImageFilesCache.Add(file.FullName.ToFilePath());
                    }
                }
                catch (Exception ex)
                {
                    // IEnumerable may throw exceptions when iterated over if permission are insufficient
                    if (ex is IOException || ex is UnauthorizedAccessException || ex is PathTooLongException)
                    {
                        // If this happens just provide an empty image file paths enumerable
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
        /// Enumerates the item paths for the directory represented by this
        /// instance with an option to recursively onclude item paths in
        /// sub-directories.
        /// </summary>
        /// <param name="cancellation">An instance of <see cref="CancellationToken"/> which can be used to cancel the batch matching operation.</param>
        /// <param name="handler">An action to invoke for any items found which match the matching criteria specified in <see cref="IItemPreviewsMatchSettings"/>.</param>
        /// <returns>
        /// A running task.
        /// </returns>
        /// <remarks>
        /// This method is asynchronous because there may be thousands of items
        /// to be enumerable and we do not want the enumeration cost (which can
        /// be pretty high) to block the calling thread. The same goes for all of
        /// the subsequent 'previews matching' method calls after this
        /// enumeration has completed, which have similar performance and number
        /// of items cost levels. Hence why the caller (which always resides on a
        /// background thread) we asynchronously jump on a background thread (as
        /// per the class creation method 'design' above), and then we
        /// synchronously call all subsequent logic and then return back to the
        /// caller on the background thread. Everything is done on the
        /// background thread but the caller is not blocked.
        /// </remarks>
        public async Task EnumerateItemsAsync(CancellationToken cancellation, Action<IBaseItem, MatchPreviewsDirectoryEnumerator> handler)
        {
            if (this.mMatchSettings.IncludeSubrepositories)
            {
                // Enumerate sub directories. Note that we do not cache items in subdirectories, these only
                // happen once for every directory we are processing (that is, the enumerators get thrown away).
                // All we need to cache for future matching loops is image file paths (not item paths).
                Queue<MatchPreviewsDirectoryEnumerator> itemEnumerators = new Queue<MatchPreviewsDirectoryEnumerator>();
                // Breadth-first walk: each directory's items are handled before its subdirectories
                // are listed, and those subdirectories are queued behind its siblings.
                itemEnumerators.Enqueue(this);
                
                while (itemEnumerators.IsNotEmpty())
                {
                    MatchPreviewsDirectoryEnumerator current = itemEnumerators.Dequeue();
                    await current.EnumerateItemsFromDirectoryOnlyAsync(cancellation, handler).ConfigureAwait(false);
                    // SubdirectoriesEnumerators is cached on each node, so walking the same tree
                    // again does not list the directories a second time.
                    itemEnumerators.EnqueueRange(current.SubdirectoriesEnumerators);
                }
            }
            else
            {
                await this.EnumerateItemsFromDirectoryOnlyAsync(cancellation, handler).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asynchronously enumerates the items for the directory represented by
        /// this wrapper instance.
        /// </summary>
        /// <param name="cancellation">An instance of <see cref="CancellationToken"/> which can be used to cancel the operation.</param>
        /// <param name="handler">An action to invoke when a local item is found.</param>
        /// <returns>
        /// A running task.
        /// </returns>
        private async Task EnumerateItemsFromDirectoryOnlyAsync(CancellationToken cancellation, Action<IBaseItem, MatchPreviewsDirectoryEnumerator> handler)
        {
            // This use of a try clause may seem excessive but
            // we really need to stop any exceptions from creating 
            // in lookups from backup drives and other drives the
            // user does not want to read and the OS fails to report
            // any issues with
            try
            {
                IEnumerable<IFileInfo> files = this.mFileSystem.EnumerateFileInfos(
                    this.DirectoryPath.FullPath, this.mItemsFilter, false, SearchOption.TopDirectoryOnly);

                // If the settings specify to use a file naming convention where preview
                // versions are contained in the file's extension we need to get rid of all 
                // versions other than the most recent version of each preview found 
                if (this.mMatchSettings.IncludeLatestVersionItemsOnly)
                {
                    files = this.GetLatestVersionedFiles(files);
                }

                // The enumerator is walked by hand inside the try block so that access errors
                // raised during lazy enumeration are caught below, not left to the caller.
                using (IEnumerator<IFileInfo> e = files.GetEnumerator())
                {
                    IFileInfo fileInfo;
                    while (e.MoveNext())
                    {
                        fileInfo = e.Current;

                        // Cancellation is checked once per file, before the pattern filter, so a
                        // cancelled run stops before the next item lookup or previews load.
                        cancellation.ThrowIfCancellationRequested();

                        if (!this.ShouldIncludeFile(fileInfo))
                        {
                            continue;
                        }

                        // Get the item related to the file. This may be an IO cache hit or file 
                        // read if this is the first time this item has ben accessed
                        IBaseItem item = this.mItemsManager.GetItemFor(fileInfo);

                        // Only load the existing previews for catalogued items that do not have a custom preview state flagged
                        if (item.IsCatalogued
                        && !item.PreviewsState.HasFlag(ItemPreviewsState.HasCustomPreview))
                        {
                            // Passing CancellationToken.None lets a load that has started run to
                            // the end, so an item is never handed on with its previews only half
                            // loaded.
                            await this.mItemPreviewsManager.LoadItemPreviewsAsync(item, CancellationToken.None).ConfigureAwait(false);
                        }

                        // Only proceed with this item if the mode is not to offset preview indices OR it has no custom previews
                        if (this.mMatchSettings.ExistingPreviewsMode != ExistingPreviewsMode.OffsetPreviewIndices ||
                            item.CustomPreviewsCount <= 0)
                        {
                            handler(item, this);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // IEnumerable may throw exceptions when iterated over if permission are insufficient
                if (ex is IOException || ex is UnauthorizedAccessException || ex is PathTooLongException)
                {
                    // If this happens just provide an empty item paths enumerable
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Removes all but the most recent version (as defined by a pre-extension
        /// number, for example xxx_preview01.jpg) of each preview file that has a
        /// version number.
        /// </summary>
        /// <param name="fileInfoList">The files list from which to remove the older versions.</param>
        /// <returns>
        /// A list containing all file names in the directory, with older versions
        /// removed.
        /// </returns>
        private IEnumerable<IFileInfo> GetLatestVersionedFiles(IEnumerable<IFileInfo> fileInfoList)
        {
            // Construct a dictionary of every file with a version number,
            // where the version stripped file path is the key, and the version 
            // number is the value.
            var initialDict = new DictionaryOfList<string, FileVersionData>(StringComparer.OrdinalIgnoreCase, false);

            foreach (IFileInfo fileInfo in fileInfoList)
            {
                long version = -1;

                string fileNameNoExtNoVersion = Path.GetFileNameWithoutExtension(fileInfo.Name);

                string keyName;

                // The pattern is anchored to the end of the name with the extension removed, so
                // "a12b" has no version and "a12" has version 12.
                Match versionMatch = Regex.Match(fileNameNoExtNoVersion, FileVersionMatchPattern);
                if (versionMatch.Success)
                {
                    // The file has a version number
                    string versionStr = versionMatch.Result("$1");
                    try
                    {
                        // The captured group holds only decimal digits, so parsing can fail here
                        // only by overflowing a long.
                        version = long.Parse(versionStr);
                    }
                    catch (OverflowException)
                    {
                        // Use the max version value if we have a massively large version number (e.g. greater than the max value of a long, 
                        // 9,223,372,036,854,775,807) as then we just use this version for this file (i.e. we don't stop enumerating - this makes things 
                        // more robust for users with poorly named files)
                        version = Int64.MaxValue;
                    }

                    // Strips the whole matched run, leading zeros included, so "shot007" and
                    // "shot7" share the key "shot"; a name made only of digits, such as "0042",
                    // gets an empty key.
                    keyName = fileNameNoExtNoVersion.Remove(fileNameNoExtNoVersion.Length - versionMatch.Value.Length);

                    List<FileVersionData> existingCandidates = null;

                    // When the key already exists, a new entry is added only if no candidate in
                    // the list shares the new file's extension.
                    if (initialDict.TryGetValue(keyName, out existingCandidates))
                    {
                        bool extensionFound = false;
                        foreach (FileVersionData candidateFileWithVersion in existingCandidates)
                        {
                            long candidateVersion = candidateFileWithVersion.Version;
                            extensionFound |= StringMatcher.ExactMatchNoCase(candidateFileWithVersion.FileInfo.Extension, fileInfo.Extension);

                            // A candidate is replaced only by a strictly higher version with the
                            // same extension (compared ignoring case), so for "a01.jpg" then
                            // "a03.png" the list keeps both files.
                            if (candidateVersion < version)
                            {
                                // We have a higher version of this preview, only replace the candidate if its extension matches
                                if (StringMatcher.ExactMatchNoCase(candidateFileWithVersion.FileInfo.Extension, fileInfo.Extension))
                                {
                                    // Replace the candidate with our higher version number and update the existing entry candidate
                                    candidateFileWithVersion.FileInfo = fileInfo;
                                    candidateFileWithVersion.Version = version;
                                }
                            }
                        }

                        if (!extensionFound)
                        {
                            initialDict.AddOrUpdate(keyName, new FileVersionData(fileInfo, version));
                        }
                    }
                    else
                    {
                        // Add the first version number for this file
                        initialDict.AddOrUpdate(keyName, new FileVersionData(fileInfo, version));
                    }
                }
                else
                {
                    // No version available use just the file name (this does assume that users have a file naming convention that ensures that no two non 
                    // version specific files have the same name, as other files that do have a version will be return AFTER this one (because they are enumerated 
                    // in the dcitionary above), and thus over write this entry with the non-versioned filename. We could get around this but it would cost us more
                    // in performance as we would need filter files that have the no-version name, then struggle to get teh date of modified/create for comparison.
                    // So relying on the users version of dir/ls/here/enumerate is faster here (which we ensure is used), as the earliest date mofidied/created
                    // file it returns will ALREADY filter out the specific version files()
                    keyName = fileNameNoExtNoVersion;

                    // An unversioned file gets the version -1 and its plain name as the key, so a
                    // versioned file whose stripped name is the same ("a1" beside "a") lands in
                    // the same list.
                    initialDict.AddOrUpdate(keyName, new FileVersionData(fileInfo));
                }
            }

            // Return just the .Items from our dictionary
            return initialDict.Values
                              .SelectMany(l => l)
                              .Select(fileData => fileData.FileInfo)
                              .ToArray();
        }

        /// <summary>
        /// Returns a value as to whether the file should be included in the
        /// lookup based on the current configuration of previews match settings
        /// in use by the <see cref="ItemsPreviewsMatcher"/>.
        /// </summary>
        /// <param name="fileInfo">The file info instance for the file in question.</param>
        /// <returns>A bool value, <see langword="true"/>, if the file matches the configured matching criteria, otherwise <see langword="false"/>.</returns>
        private bool ShouldIncludeFile(IFileInfo fileInfo)
        {
            IItemsMatchPattern matchPattern = this.mMatchSettings.ItemsMatchPattern;
            IItemsMatchPattern excludePattern = this.mMatchSettings.ItemsExcludePattern;

            FilePath filePath = fileInfo.FullName.ToFilePath();

            // An empty include pattern accepts every file, while an empty exclude pattern rejects
            // none; exclusion takes priority over inclusion.
            bool shouldMatch = matchPattern.IsEmpty || matchPattern.IsMatch(filePath);
            bool shouldNotMatch = !excludePattern.IsEmpty && excludePattern.IsMatch(filePath);

            return shouldMatch && !shouldNotMatch;
        }

        #endregion
    }
}
