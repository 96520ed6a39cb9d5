using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.IO;

namespace Connecter.Components.AutoAssignPreviews
{
    using Model;

    /// <summary>
    /// Class encapsulating generation - calculating values only the first
    /// time they are needed, in a delayable manner - of the list of item files
    /// and image filenames present in the directory provided (including
    /// or not subdirectories as according to the settings) and subdirectories
    /// enumerators, and 
    /// offering a method to process them and add previews on each encountered item
    /// if there are items which match these images.
    /// </summary>
    internal class MatchPreviewsDirectoryEnumerator
    {
        #region Private private methods
        /// <summary> This method obtains the item files of this directory
        /// from the file system according to the settings and invokes the
        /// handler for each item which supports previews and should be
        /// processed.
        /// </summary>
        private async Task EnumerateItemsFromDirectoryOnlyAsync(
            CancellationToken cancellation,
            Func<IBaseItem, MatchPreviewsDirectoryEnumerator, Task> handler)
        {
            // Any exception caught below ends this directory silently, including an IOException
            // thrown by the handler. Items already passed to the handler stay handled, and the
            // traversal goes on with the next directory.
            try
            {
                var fileInfoList = mFileSystem.EnumerateFileInfos(
                    directoryPath: DirectoryPath.FullPath,
                    filter: mItemsFilter,
                    isExcludeFilter: false,
                    searchOption: SearchOption.TopDirectoryOnly);

                // Filter by latest version check, if enabled.
                if (mMatchSettings.IncludeLatestVersionItemsOnly)
                {
                    // Applied before the per-file checks, so an older version is skipped even when
                    // the newest one does not support previews.
                    fileInfoList = GetLatestVersionedFiles(fileInfoList);
                }

                using (var fileInfoListEnumerator = fileInfoList.GetEnumerator())
                {
                    while (fileInfoListEnumerator.MoveNext())
                    {
                        IFileInfo file = fileInfoListEnumerator.Current;

                        // Checked once per file. OperationCanceledException is not among the
                        // caught types, so it leaves this method and stops the whole traversal.
                        cancellation.ThrowIfCancellationRequested();

                        var itemFilePath = file.FullName.ToFilePath();
                        if (!ItemSupportsPreviews(itemFilePath)
                            || !mImageFilesToItemMatchStrategy.ShouldIncludeFile(itemFilePath))
                        {
                            continue;
                        }

                        var item = mItemsManager.GetItemFor(file);
                        if (item.IsCatalogued && !item.PreviewsState.HasFlag(ItemPreviewsState.NotAvailable))
                        {
                            // This is important to ensure
                            // that UnifiedItemPreviews are loaded
                            // if they can; the try assign method
                            // requires this operation to happen
                            // before checking if the item has
                            // previews or not.
                            await mItemPreviewsManager.LoadItemPreviewsAsync(item, default(NativePreviewLoadOptions), CancellationToken.None).ConfigureAwait(false);
                        }

                        // Unified or custom previews already catalogued
                        // in the settings?
                        if (mMatchSettings.ExistingPreviewsMode == ExistingPreviewsMode.IgnoreItemsWithExistingPreviews
                            && item.CustomPreviewsCount > 0)
                        {
                            // Item already has custom previews, stop any further processing
                            continue;
                        }

                        // The handler gets this enumerator so it can look for images relative to
                        // the item's own directory.
                        await handler(item, this).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is PathTooLongException)
            {
                // Happens in the case of special folders
                // like Recycle Bin in Windows or in the
                // case of folders without Read access
            }
        }
        #endregion

        /// <summary>
        /// Inner class used to keep a file and its version
        /// optionally.
        /// </summary>
        private class FileVersionData
        {
            /// <summary>
            /// -1 marks a file without a version. Both properties are overwritten when a newer file
            /// of the same base name and extension takes over the entry.
            /// </summary>
            public long Version { get; set; }
            public IFileInfo FileInfo { get; set; }

            public FileVersionData(IFileInfo fileInfo)
                : this(fileInfo, -1) { }

            public FileVersionData(IFileInfo fileInfo, long version)
            {
                FileInfo = fileInfo;
                Version = version;
            }
        }

        /// <summary>
        /// Trailing digits of the name without extension form the version. Leading zeros fall
        /// outside the group, so they are dropped from the number but still cut from the base name.
        /// "chair_v010" gives version 10 and base "chair_v"; "chair_000" gives version 0 and base
        /// "chair_".
        /// </summary>
        private const string FileVersionMatchPattern = @"0*(\d+)\z";

        private readonly IFileSystem mFileSystem;
        private readonly IItemsManager mItemsManager;
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly IItemPreviewsManager mItemPreviewsManager;
        private readonly IItemPreviewsMatchSettingsBase mMatchSettings;
        private readonly IImageFilesToItemMatchStrategy mImageFilesToItemMatchStrategy;

        private readonly FilesFilter mItemsFilter;
        private readonly FilesFilter mImagesFilter;

        private List<FilePath> mImageFilesCache;
        private MatchPreviewsDirectoryEnumerator mParentDirectoryEnumerator;
        private List<MatchPreviewsDirectoryEnumerator> mSubDirectoriesEnumerators;

        public DirectoryPath DirectoryPath { get; private set; }

        // Lazy evaluated just-in-time...
        public MatchPreviewsDirectoryEnumerator ParentDirectoryEnumerator
        {
            // Null for a root directory. A parent built here is a new enumerator with its own
            // caches, and its subdirectory list holds new instances, not this one.
            get
            {
                if (mParentDirectoryEnumerator == null
                    && !DirectoryPath.IsRoot)
                {
                    mParentDirectoryEnumerator = new MatchPreviewsDirectoryEnumerator(
                        mFileSystem, mItemsManager, mItemTypeSystem,
                        mItemPreviewsManager, mMatchSettings, mImageFilesToItemMatchStrategy, DirectoryPath.Parent);
                }

                return mParentDirectoryEnumerator;
            }

            // Set when a parent builds its children, so they point back to that parent instead of
            // creating another.
            private set
            {
                mParentDirectoryEnumerator = value;
            }
        }

        // Lazy evaluated just-in-time...
        public IEnumerable<MatchPreviewsDirectoryEnumerator> SubdirectoriesEnumerators
        {
            get
            {
                // Built once. If listing fails, the partial or empty list is kept and never
                // retried.
                if (mSubDirectoriesEnumerators == null)
                {
                    mSubDirectoriesEnumerators = new List<MatchPreviewsDirectoryEnumerator>();

                    try
                    {
                        var directoriesInfoList = mFileSystem.EnumerateDirectories(
                            DirectoryPath.FullPath,
                            SearchOption.TopDirectoryOnly);

                        foreach (var directory in directoriesInfoList)
                        {
                            var enumerator = new MatchPreviewsDirectoryEnumerator(
                                mFileSystem, mItemsManager, mItemTypeSystem, mItemPreviewsManager,
                                mMatchSettings, mImageFilesToItemMatchStrategy, directory.ToDirectoryPath());

                            // No locking since we own the list until we publish it...
                            enumerator.ParentDirectoryEnumerator = this;
                            // Each child shares this enumerator's settings, services and strategy;
                            // only the directory differs.
                            mSubDirectoriesEnumerators.Add(enumerator);
                        }
                    }
                    catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is PathTooLongException)
                    {
                        // Happens in the case of special folders
                        // like Recycle Bin in Windows or in the
                        // case of folders without Read access
                    }
                }

                return mSubDirectoriesEnumerators;
            }
        }

        public MatchPreviewsDirectoryEnumerator(
            IFileSystem fileSystem,
            IItemsManager itemsManager,
            IItemTypeSystem itemTypeSystem,
            IItemPreviewsManager itemPreviewsManager,
            IItemPreviewsMatchSettingsBase settings,
            IImageFilesToItemMatchStrategy imageFilesToItemMatchStrategy,
            DirectoryPath directoryPath)
        {
            mMatchSettings = settings;

            mFileSystem = fileSystem;
            mItemsManager = itemsManager;
            mItemTypeSystem = itemTypeSystem;
            mItemPreviewsManager = itemPreviewsManager;
            mImageFilesToItemMatchStrategy = imageFilesToItemMatchStrategy;
            DirectoryPath = directoryPath;

            // The value returned by AddExtensionToFilter is stored back, so each extension is
            // added to the filter built so far.
            mItemsFilter = new FilesFilter();
            foreach (var ext in mMatchSettings.ItemsFileFormats)
            {
                mItemsFilter = mItemsFilter.AddExtensionToFilter(ext);
            }

            mImagesFilter = new FilesFilter();
            foreach (var ext in mMatchSettings.ImagesFileFormats)
            {
                mImagesFilter = mImagesFilter.AddExtensionToFilter(ext);
            }
        }

        public void EnumerateImageFiles(
            ImagesEnumerationOptions imagesEnumerationOptions,
            Action<IEnumerable<FilePath>> onFilesEnumerated)
        {
            // Levels count the starting directory as 1. OneLevel (max 1) therefore reads only this
            // directory, and WithSubfolders(2) adds its immediate subdirectories.
            const int initialLevel = 1;
            EnumerateImagesCore(imagesEnumerationOptions, initialLevel, onFilesEnumerated);
        }

        public async Task EnumerateItemsAsync(
            CancellationToken cancellation,
            Func<IBaseItem, MatchPreviewsDirectoryEnumerator, Task> handler)
        {
            // If we won't include subfolders, only process this folder. Otherwise,
            // enumerate this folder and subfolders and keep until the end.

            if (!this.mMatchSettings.IncludeSubrepositories)
            {
                await EnumerateItemsFromDirectoryOnlyAsync(cancellation, handler).ConfigureAwait(false);
            }
            else
            {
                // Intentionally the same single queue instance is shared and continuously appended
                // to; having a FIFO queue this is a breadth first traversal all through the repository
                // no matter how deep the subdirectories are...
                var directoryEnumeratorsQueue = new Queue<MatchPreviewsDirectoryEnumerator>();
                directoryEnumeratorsQueue.Enqueue(this);

                // Loop until we have no more directories to enumerate...
                while (directoryEnumeratorsQueue.IsNotEmpty())
                {
                    // For each directory enumerator, get rid of the items, if any
                    // and enqueue its subdirectories...
                    var directoryEnumerator = directoryEnumeratorsQueue.Dequeue();
                    // A directory's items are handled before its subdirectories are listed, and
                    // every directory at one depth comes before any deeper one.
                    await directoryEnumerator.EnumerateItemsFromDirectoryOnlyAsync(cancellation, handler).ConfigureAwait(false);
                    directoryEnumeratorsQueue.EnqueueRange(directoryEnumerator.SubdirectoriesEnumerators);
                }
            }
        }
        #region Private methods

        private void EnumerateImagesCore(
            ImagesEnumerationOptions imagesEnumerationOptions,
            int level,
            Action<IEnumerable<FilePath>> onFilesEnumerated)
        {
            // Start at the current directory - include its subfile images ...
            // Using the directory enumerator is advantagous because the image files
            // are calculated only the first time requested ...
            EnumerateImageFilesFromThisDirectory(onFilesEnumerated);

            // If subfolders are requested and we haven't reached the max. level...
            if (imagesEnumerationOptions.IncludeSubfolders)
            {
                int nextLevel = level + 1;
                // MaxLevel is only consulted when IncludeSubfolders is true.
                if (nextLevel <= imagesEnumerationOptions.MaxLevel)
                {
                    // Let's get everything else...

                    foreach (var subdirectoryEnumerator in this.SubdirectoriesEnumerators)
                    {
                        subdirectoryEnumerator.EnumerateImagesCore(
                            imagesEnumerationOptions,
                            nextLevel,
                            onFilesEnumerated);
                    }
                }
            }
        }

        private void EnumerateImageFilesFromThisDirectory(
            Action<IEnumerable<FilePath>> onFilesEnumerated)
        {
            // Read from disk once per enumerator. Later calls reuse the stored list, and so does a
            // failed read, whose list stays empty or partial.
            if (this.mImageFilesCache == null)
            {
                this.mImageFilesCache = new List<FilePath>();

                try
                {
                    var fileInfoList = mFileSystem.EnumerateFileInfos(
                        directoryPath: this.DirectoryPath.FullPath,
                        filter: mImagesFilter,
                        isExcludeFilter: false,
                        searchOption: SearchOption.TopDirectoryOnly);

                    // If requested, only include files whose version
                    // is the latest for each file which uses the naming convention.
                    if (mMatchSettings.IncludeLatestVersionImagesOnly)
                    {
                        // Applied before caching, so every later call sees only the newest
                        // versions.
                        fileInfoList = GetLatestVersionedFiles(fileInfoList);
                    }

                    foreach (var file in fileInfoList)
                    {
                        this.mImageFilesCache.Add(file.FullName.ToFilePath());
                    }
                }
                catch (Exception x) when (x is IOException || x is UnauthorizedAccessException || x is PathTooLongException)
                {
                    // Happens in the case of special folders
                    // like Recycle Bin in Windows or in the
                    // case of folders without Read access
                }
            }

            // Called once per directory even when the list is empty. The cached list itself is
            // passed, not a copy.
            onFilesEnumerated(this.mImageFilesCache);
        }

        private IEnumerable<IFileInfo> GetLatestVersionedFiles(IEnumerable<IFileInfo> fileInfoList)
        {
            // Files without version use -1 as the default revision version to ensure unversioned
            // files are successfully added to the results collection.
            //
            // So, if we normalize the filenames by stripping both the versioning and the path, we can group
            // each image name and know which is the latest revision...
            var allFilesByNormalizedFilenameOrderedByVersion = new DictionaryOfList<string, FileVersionData>(StringComparer.OrdinalIgnoreCase, skipDuplicateValues: false);

            foreach (var file in fileInfoList)
            {
                // -1 sits below every parsed version, which is never negative. So an unversioned
                // "chair.jpg" seen first is replaced by "chair2.jpg", since both group under
                // "chair".
                long version = -1;
                string normalizedFilename;

                string filenameWithoutExtension = Path.GetFileNameWithoutExtension(file.Name);
                var versionMatch = Regex.Match(filenameWithoutExtension, FileVersionMatchPattern);
                if (versionMatch.Success)
                {
                    var versionMatchResult = versionMatch.Result("$1");

                    try
                    {
                        // A run of digits too long for a long counts as the highest possible
                        // version.
                        version = Int64.Parse(versionMatchResult);
                    }
                    catch (OverflowException)
                    {
                        version = Int64.MaxValue;
                    }

                    // The normalized filename must strip the file extension
                    normalizedFilename = filenameWithoutExtension.Remove(filenameWithoutExtension.Length - versionMatch.Value.Length);

                    // Add the version only if the image extension is the same - that means we
                    // will replace that instance if a version is found with the same base name
                    // AND extension that ITEM...
                    List<FileVersionData> fileVersionDataList;
                    // If the base name already has an entry with the same extension, this file is
                    // not added as a new one. It only replaces entries with the same extension
                    // (case-insensitive) and a strictly lower version. Of two equal versions, such
                    // as "a01" and "a1", the one enumerated first stays.
                    if (allFilesByNormalizedFilenameOrderedByVersion.TryGetValue(normalizedFilename, out fileVersionDataList))
                    {
                        bool sameExtensionFound = false;
                        foreach (var fileVersionData in fileVersionDataList)
                        {
                            if (fileVersionData.FileInfo.Extension.ExactMatchNoCase(file.Extension))
                            {
                                sameExtensionFound = true;
                                if (fileVersionData.Version < version)
                                {
                                    fileVersionData.FileInfo = file;
                                    fileVersionData.Version = version;
                                }
                            }
                        }

                        if (sameExtensionFound)
                        {
                            continue;
                        }
                    }
                }
                else
                {
                    // Keep the normalized filename without the versioning codes
                    normalizedFilename = filenameWithoutExtension;
                }

                // Only create a new version entry
                allFilesByNormalizedFilenameOrderedByVersion.AddOrUpdate(normalizedFilename, new FileVersionData(file, version));
            }

            // Returned as an array so callers walk a fixed set of the kept files.
            return allFilesByNormalizedFilenameOrderedByVersion.Values.SelectMany(l => l).Select(fileData => fileData.FileInfo).ToArray();
        }

        private bool ItemSupportsPreviews(FilePath itemFilePath)
        {
            // There are item types whose items doesn't specify
            // a physical model - geometry - like in the case of
            // the Revit extension for instance; items with
            // no geometries don't support previews...

            return mItemTypeSystem.GetItemType(itemFilePath).SupportsPreviews(itemFilePath.FileExtension);
        }
        #endregion

        public override string ToString()
        {
            return DirectoryPath.ToString();
        }
    }

    /// <summary>
    /// Helper class that pairs directory enumerators to items.
    /// </summary>
    internal class ItemDirectoryEnumeratorPair
    {
        public IBaseItem Item { get; private set; }
        public MatchPreviewsDirectoryEnumerator ItemDirectoryEnumerator { get; private set; }

        public ItemDirectoryEnumeratorPair(IBaseItem item, MatchPreviewsDirectoryEnumerator directoryEnumerator)
        {
            Item = item;
            ItemDirectoryEnumerator = directoryEnumerator;
        }
    }

    internal class ImagesEnumerationOptions
    {
        /// <summary>
        /// With max 1 no subdirectory is reached, so this reads the starting directory only, like
        /// CurrentLevelOnly.
        /// </summary>
        public static readonly ImagesEnumerationOptions OneLevel = new ImagesEnumerationOptions(includeSubfolders: true, maxLevel: 1);
        /// <summary>
        /// MaxLevel is ignored here because IncludeSubfolders is false.
        /// </summary>
        public static readonly ImagesEnumerationOptions CurrentLevelOnly = new ImagesEnumerationOptions(includeSubfolders: false, maxLevel: 0);

        public static ImagesEnumerationOptions WithSubfolders(int maxLevel)
        {
            return new ImagesEnumerationOptions(includeSubfolders: true, maxLevel: maxLevel);
        }

        public bool IncludeSubfolders { get; private set; }

        public int MaxLevel { get; private set; }

        public ImagesEnumerationOptions(bool includeSubfolders, int maxLevel)
        {
            IncludeSubfolders = includeSubfolders;
            MaxLevel = maxLevel;
        }

        public override string ToString()
        {
            return string.Format("Include subfolders: {0}, Max Level {1}", IncludeSubfolders, MaxLevel);
        }
    }
}
