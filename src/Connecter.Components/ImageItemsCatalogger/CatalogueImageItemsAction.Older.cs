/*
 * Scans repository folders for image files, reads each file's keywords, turns every keyword into a
 * tag path, and then tags the matching items in batches, recording each tag and tagging step in
 * the operations file. ExecuteAsync runs the work on a pool task: it builds the extension filter
 * once, then for each repository path fills mTagPathFileInfoListMap through GetTagFilesPairs and
 * tags from it through AddItemsToTagsAsync. The map, the hash sets and the counters in mInfo live
 * for the whole run, and every progress report passes the same mInfo object.
 */
namespace Connecter.Components.ImageItemsCatalogger
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using sybelio.IO;
    using sybelio.Diagnostics;
    using Connecter;
    using Connecter.IO;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model;

    internal class CatalogueImageItemsAction
    {
        /// <summary>
        /// Upper bound on how many items one TagItemsAsync call receives.
        /// </summary>
        private const int ItemsBatchSize = 500;
        
        private readonly IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IImageFilesManager mImageFilesManager;
        private readonly IProgress<IImageItemsCataloggerProgressInfo> mProgress;
        private readonly OperationsFile mOperationsFile;
        /// <summary>
        /// IDs of tags this action created; used to flag operations recorded for those tags.
        /// </summary>
        private readonly HashSet<long> mTagIDsAddedFromTool;
        /// <summary>
        /// Tags that received at least one item; a true result from Add is what increments
        /// TagsWithAddedFilesCount, so each tag is counted once.
        /// </summary>
        private readonly HashSet<long> mTagsWithAddedItemsIDs;
        /// <summary>
        /// Distinct paths of tagged files; its count becomes AddedFilesCount, so a file tagged
        /// under several tags counts once.
        /// </summary>
        private readonly HashSet<FilePath> mCataloguedItemPaths;
        private readonly HashSet<DirectoryPath> mProcessedDirectories;
        /// <summary>
        /// Maps each tag path to the files whose keywords produced it.
        /// </summary>
        private readonly DictionaryOfList<TagPath, IFileInfo> mTagPathFileInfoListMap;
        private readonly CatalogueImageItemsActionParams mParams;
        private readonly CatalogueImageItemsActionProgressInfo mInfo;
        private FilesFilter mImageFilesIncludeFilter;

        #region Constructor

        public CatalogueImageItemsAction(IFileSystem fileSystem, ITagsManager tagsManager, IItemsManager itemsManager,
            IRootTagsContainer tagsContainer, IImageFilesManager imageFilesManager, IProgress<IImageItemsCataloggerProgressInfo> progress, OperationsFile operationsFile, 
            CatalogueImageItemsActionParams prms)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mTagsContainer = tagsContainer;
            mImageFilesManager = imageFilesManager;
            mOperationsFile = operationsFile;
            mProgress = progress;
            mParams = prms;
            mTagsWithAddedItemsIDs = new HashSet<long>();
            mTagIDsAddedFromTool = new HashSet<long>();
            mProcessedDirectories = new HashSet<DirectoryPath>();
            mCataloguedItemPaths = new HashSet<FilePath>();
            mTagPathFileInfoListMap = new DictionaryOfList<TagPath, IFileInfo>(false);
            mInfo = new CatalogueImageItemsActionProgressInfo();
            mImageFilesIncludeFilter = new FilesFilter();
        }

        #endregion

        #region Execution

        public Task ExecuteAsync()
        {
            // Passing the token to Task.Run means a token cancelled before the task starts cancels
            // it without running the body.
            return Task.Run(async () =>
            {
                InitializeFilesFilter();

                foreach (DirectoryPath directoryPath in mParams.RepositoryPaths)
                {
                    mParams.Cancellation.ThrowIfCancellationRequested();
                    GetTagFilesPairs(directoryPath);
                    await AddItemsToTagsAsync().ConfigureAwait(false);
                }

            }, mParams.Cancellation);
        }

        private void InitializeFilesFilter()
        {
            // AddExtensionsToFilter returns the filter, so the result is assigned back to the
            // field.
            mImageFilesIncludeFilter = FilesFilter.AddExtensionsToFilter(mImageFilesIncludeFilter,
                mParams.Options.ImageFileExtensions.Select(e => e.Value));
        }

        #endregion

        #region Files scan

        private void GetTagFilesPairs(DirectoryPath directoryPath)
        {
            SearchOption searchOption = mParams.Options.IncludeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            mFileSystem.SafelyEnumerateFiles(directoryPath.FullPath, mImageFilesIncludeFilter, mParams.FoldersExcludeFilter, searchOption, finfo =>
            {
                mParams.Cancellation.ThrowIfCancellationRequested();
                var path = finfo.FullName.ToFilePath();
                // Add returns true only the first time a folder is seen, so ten files in one
                // folder increment the directory count once.
                if (mProcessedDirectories.Add(path.DirectoryPath))
                {
                    mInfo.ProcessedDirectoriesCount++;
                    mProgress.Report(mInfo);
                }

                // Files that pass the filter but whose keywords cannot be read are skipped and not
                // counted as processed, although their folder was already counted.
                if (!mImageFilesManager.CanGetKeywordsForExtension(path.FileExtension))
                {
                    return;
                }

                mInfo.ProcessedFilesCount++;
                mProgress.Report(mInfo);

                // A failure on one file is logged and scanning continues; keywords mapped before
                // the failure stay in the map.
                try
                {
                    IEnumerable<string> keywords = mImageFilesManager.GetKeywords(path);
                    foreach (string keyword in keywords)
                    {
                        string[] tagPath = mParams.Options.ParseKeywordAsTagPath ? keyword.ToStringArray(mParams.Options.TagPathSeparator) : new string[] { keyword };
                        if (!mParams.ParentTagName.IsNullOrEmpty())
                        {
                            // The parent name becomes the root segment: with ParentTagName
                            // "Imported", ["Places", "Paris"] becomes ["Imported", "Places",
                            // "Paris"].
                            tagPath = new[] { mParams.ParentTagName }.Concat(tagPath).ToArray();
                        }

                        // Runs before whitespace removal and also applies to the prepended parent
                        // name.
                        if (mParams.Options.UppercaseFirstLetterInTagNames)
                        {
                            for (int i = 0; i < tagPath.Length; i++)
                            {
                                tagPath[i] = tagPath[i].UppercaseFirstChar();
                            }
                        }

                        if (mParams.Options.IgnoreWhitespaceInNames)
                        {
                            for (int i = 0; i < tagPath.Length; i++)
                            {
                                // Replace removes every space, so "New York" becomes "NewYork";
                                // Trim then only strips other leading or trailing whitespace.
                                tagPath[i] = tagPath[i].Replace(" ", string.Empty).Trim();
                            }
                        }

                        mTagPathFileInfoListMap.AddOrUpdate(new TagPath(tagPath), finfo);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while processing files for tags from keywords");
                }
            });
        }

        #endregion

        #region Items tagging

        private async Task AddItemsToTagsAsync()
        {
            foreach (KeyValuePair<TagPath, List<IFileInfo>> tagPathPair in mTagPathFileInfoListMap)
            {
                mParams.Cancellation.ThrowIfCancellationRequested();
                TagPath tagPath = tagPathPair.Key;
                List<IFileInfo> fileInfos = tagPathPair.Value;

                // Files already tagged with an existing tag are dropped here, compared by full
                // path without regard to case; RemoveAll changes the list stored in the map.
                ITag tag = mTagsContainer.FindByPath(tagPath);
                if (tag != null)
                {
                    HashSet<string> itemPathsFromTag = tag.GetTaggedItems().Select(i => i.FilePath.FullPath).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    fileInfos.RemoveAll(f => itemPathsFromTag.Contains(f.FullName));
                }

                // When every file is already tagged, the tag path is skipped and no tag is
                // created.
                IBaseItem[] items = fileInfos.Select(mItemsManager.GetItemFor).ToArray();
                if (items.Length == 0)
                {
                    continue;
                }

                try
                {
                    if (tag == null)
                    {
                        // Missing tags are created only after it is known there are items to add.
                        tag = await GetOrCreateTagByPathAsync(tagPath).ConfigureAwait(false);
                    }

                    // Runs once per batch: it tags the batch, then updates the distinct-file and
                    // distinct-tag counters.
                    Func<IReadOnlyList<IBaseItem>, Task> tagItems = async batch =>
                    {
                        await mItemsManager.TagItemsAsync(batch, tag).ConfigureAwait(false);
                        foreach (IBaseItem item in batch)
                        {
                            mCataloguedItemPaths.Add(item.FilePath);
                        }

                        if (mTagsWithAddedItemsIDs.Add(tag.ID))
                        {
                            mInfo.TagsWithAddedFilesCount++;
                        }

                        // Reports only when the distinct count grew; a batch of files already
                        // catalogued under another tag changes nothing and sends no report.
                        if (mInfo.AddedFilesCount != mCataloguedItemPaths.Count)
                        {
                            mInfo.AddedFilesCount = mCataloguedItemPaths.Count;
                            mProgress.Report(mInfo);
                        }
                    };

                    AsyncCollectionBatchProcessor<IBaseItem> batchProcessor = AsyncCollectionBatchProcessor.Create(
                        ItemsBatchSize,
                        items,
                        tagItems,
                        mParams.Cancellation
                    );

                    await batchProcessor.ExecuteAsync().ConfigureAwait(false);
                    IEnumerable<string> paths = Enumerable.Empty<string>();
                    // A full success records every item's path under the tag.
                    if (batchProcessor.IsSuccessful)
                    {
                        paths = items.Select(i => i.FilePath.FullPath);
                    }
                    else
                    {
                        if (batchProcessor.IsErrored)
                        {
                            Log.Error(batchProcessor.Exception, "Error while adding items to tags");
                        }

                        // After an error or cancellation, the first ProcessedItemsCount items are
                        // taken as the ones tagged and only their paths are recorded.
                        if (batchProcessor.ProcessedItemsCount > 0)
                        {
                            paths = items.Take(batchProcessor.ProcessedItemsCount).Select(i => i.FilePath.FullPath);
                        }
                    }

                    if (paths.Any())
                    {
                        // The last argument flags whether this action created the tag.
                        mOperationsFile.AddOperation(OperationData.Create(tag, paths, mTagIDsAddedFromTool.Contains(tag.ID)));
                    }
                }
                catch (Exception e)
                {
                    // Any failure for one tag path, including tag creation, is logged and the loop
                    // moves on to the next tag path.
                    Log.Error(e, "Error while adding items to tag");
                }
            }
        }

        /// <summary>
        /// Resolves a tag path segment by segment: the first segment is looked up by name through
        /// the container, each later one as a child of the previous tag, and every missing segment
        /// is created, recorded in the operations file, remembered in mTagIDsAddedFromTool and
        /// counted. For ["Places", "Paris"] where only "Places" exists, just "Paris" is created and
        /// AddedTagsCount rises by one.
        /// </summary>
        private async Task<ITag> GetOrCreateTagByPathAsync(TagPath tagPath)
        {
            if (tagPath.Count == 0)
            {
                return null;
            }

            ITag tag = mTagsContainer.FindTagByName(tagPath.First());
            if (tag == null)
            {
                tag = await mTagsManager.AddTagAsync(tagPath.First()).ConfigureAwait(false);
                mOperationsFile.AddOperation(OperationData.Create(tag, true));
                mTagIDsAddedFromTool.Add(tag.ID);
                mInfo.AddedTagsCount++;
                mProgress.Report(mInfo);
            }

            for (int i = 1; i < tagPath.Count; i++)
            {
                string tagName = tagPath[i];
                ITag child = tag.GetChildByName(tagName);
                if (child == null)
                {
                    child = await mTagsManager.AddTagAsync(tagName, tag).ConfigureAwait(false);
                    mOperationsFile.AddOperation(OperationData.Create(child, true));
                    mTagIDsAddedFromTool.Add(child.ID);
                    mInfo.AddedTagsCount++;
                    mProgress.Report(mInfo);
                }

                tag = child;
            }

            return tag;
        }

        #endregion
    }
}
