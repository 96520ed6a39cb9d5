/*
 * Collects files from a repository folder into tag-name groups, then tags them as items and
 * creates any missing tags. ExecuteAsync runs fixed steps in order. It resolves the optional
 * parent tag, fills mTagNameFileInfosMap by pattern matching or from top-level subfolders,
 * optionally merges names that differ only in whitespace or case, and then tags the files in
 * batches. Each created tag and each set of tagged items is written to the operations file.
 * Progress goes through one shared mInfo object that is mutated and reported again and again.
 */
namespace Connecter.Components.ImageItemsCatalogger
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security;
    using System.Threading.Tasks;
    using System.Text.RegularExpressions;

    using Connecter.IO;
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Components.ItemsCatalogger;
    using sybelio.IO;
    using sybelio.Diagnostics;

    internal class CatalogueItemsAction
    {
        private const int ItemsBatchSize = 2000;
        private readonly HashSet<string> mModelExtensions;
        private readonly HashSet<string> mImageExtensions;
        private readonly IFileSystem mFileSystem;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IRootTagsContainer mTagsContainer;
        private readonly IProgress<IItemsCataloggerProgressInfo> mProgress;
        private ITag mParentTag;
        private readonly OperationsFile mOperationsFile;
        /// <summary>
        /// Maps a tag name, spelled as taken from a folder name, to the files gathered for it. The
        /// default comparer is case-sensitive, so "cars" and "Cars" stay separate keys unless the
        /// whitespace merge runs.
        /// </summary>
        private readonly Dictionary<string, List<IFileInfo>> mTagNameFileInfosMap;
        /// <summary>
        /// One instance for the whole run; each Report call passes this same object after changing
        /// its counters.
        /// </summary>
        private readonly CatalogueItemsActionProgressInfo mInfo;
        /// <summary>
        /// Case-insensitive set of directories seen while enumerating files, so each directory
        /// raises the counter only once.
        /// </summary>
        private readonly HashSet<string> mProcessedDirectories;
        /// <summary>
        /// Distinct tagged item paths across all tags; its size becomes AddedFilesCount, so a file
        /// tagged under two tags counts once.
        /// </summary>
        private readonly HashSet<string> mCataloguedItemFullPathEnc;
        /// <summary>
        /// IDs of tags that received at least one batch, so TagsWithAddedFilesCount counts each tag
        /// once.
        /// </summary>
        private readonly HashSet<long> mTagsWithAddedItemsIDs;
        private readonly CatalogueItemsActionParams mParams;

        public CatalogueItemsAction(IFileSystem fileSystem, ITagsManager tagsManager, IItemsManager ttemsManager, IRootTagsContainer tagsContainer, IProgress<IItemsCataloggerProgressInfo> progress, OperationsFile operationsFile, CatalogueItemsActionParams prms)
        {
            this.mFileSystem = fileSystem;
            this.mTagsManager = tagsManager;
            this.mItemsManager = ttemsManager;
            this.mTagsContainer = tagsContainer;
            this.mProgress = progress;
            this.mParams = prms;

            this.mCataloguedItemFullPathEnc = new HashSet<string>();
            this.mTagsWithAddedItemsIDs = new HashSet<long>();
            this.mProcessedDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            this.mInfo = new CatalogueItemsActionProgressInfo();
            this.mOperationsFile = operationsFile;
            this.mTagNameFileInfosMap = new Dictionary<string, List<IFileInfo>>();

            // Extension sets ignore case, so an extension listed as ".jpg" also matches ".JPG".
            this.mModelExtensions = this.mParams.Options.ModelFileExtensions.ToHashSet(StringComparer.OrdinalIgnoreCase);
            this.mImageExtensions = this.mParams.Options.ImageFileExtensions.ToHashSet(StringComparer.OrdinalIgnoreCase);
        }

        public async Task ExecuteAsync()
        {
            // The parent tag must be resolved before tagging, because AddItemsToTagsAsync searches
            // under it and creates new tags as its children.
            if (!string.IsNullOrEmpty(this.mParams.ParentTagName))
            {
                await this.EnsureParentTag().ConfigureAwait(false);
            }

            if (this.mParams.Options.Mode == ItemsCatalogueMode.MatchByPattern)
            {
                this.GetTagFilesPairsPatternMatching();
            }
            else if (this.mParams.Options.Mode == ItemsCatalogueMode.TagsFromSubfolders)
            {
                this.GetTagFilesFromSubfolders();
            }
            else
            {
                // An unsupported mode throws before any tag is created or any item is tagged.
                throw new InvalidOperationException(string.Format("Mode {0} is not supported", this.mParams.Options.Mode));
            }

            // Merging has to run after the map is complete and before tagging, or duplicate
            // spellings would become separate tags.
            if (this.mParams.Options.IgnoreWhitespaceInNames)
            {
                ProcessWhiteSpacesInNames();
            }

            await this.AddItemsToTagsAsync().ConfigureAwait(false);
        }

        private async Task EnsureParentTag()
        {
            this.mParentTag = Model.TagsExtensions.FindTagByName(this.mTagsContainer, this.mParams.ParentTagName, true);
            // A parent tag that is not found is created at the root, since AddTagAsync gets a null
            // parent here.
            if (this.mParentTag == null)
            {
                string tagName = this.mParams.ParentTagName;
                if (this.mParams.Options.UppercaseFirstLetterInTagNames)
                {
                    tagName = StringUtil.UppercaseFirstChar(tagName);
                }

                var tag = await this.mTagsManager.AddTagAsync(tagName, null).ConfigureAwait(false);
                this.mParentTag = tag;
                // Recorded as added by the tool, so undo can remove the parent tag this run created.
                this.mOperationsFile.AddOperation(OperationData.Create(this.mParentTag, tagAddedFromTool: true));
            }
        }

        /// <summary>
        /// Walks the repository breadth-first. The root itself is never a tag folder. A folder
        /// whose name has '_' after the first character becomes a tag folder named by the prefix,
        /// and its whole subtree is collected without being queued further. For example, "cars_old"
        /// gives the tag "cars", while "_misc" (underscore at index 0) is only searched for
        /// subfolders. Several folders with the same prefix add to one list.
        /// </summary>
        private void GetTagFilesPairsPatternMatching()
        {
            var dirs = new Queue<DirectoryPath>();
            dirs.Enqueue(this.mParams.RepositoryPath);

            while (dirs.Any())
            {
                this.mParams.Cancellation.ThrowIfCancellationRequested();

                try
                {
                    var currentDirPath = dirs.Dequeue();

                    this.mInfo.ProcessedDirectoriesCount += 1;
                    this.mProgress.Report(this.mInfo);

                    // IndexOf is -1 with no underscore and 0 with a leading one; neither passes
                    // the i > 0 test.
                    int i = currentDirPath.Name.Value.IndexOf('_');
                    if (i > 0 && !string.Equals(currentDirPath.FullPath, this.mParams.RepositoryPath.FullPath, StringComparison.OrdinalIgnoreCase))
                    {
                        var tagName = currentDirPath.Name.Value.Substring(0, i);
                        this.ProcessDirectoryAndSubdirectories(currentDirPath, tagName);
                    }
                    else
                    {
                        var subDirs = this.mFileSystem.EnumerateDirectories(currentDirPath.FullPath, SearchOption.TopDirectoryOnly);
                        foreach (var subDir in subDirs)
                        {
                            dirs.Enqueue(DirectoryPath.Create(subDir));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // These errors skip only the folder just dequeued. Its subfolders are never
                    // queued if enumerating them failed. Any other exception, including
                    // cancellation, is rethrown and ends the walk.
                    if (ex is PathTooLongException || ex is UnauthorizedAccessException || ex is SecurityException || ex is IOException)
                    {
                        // ignore this directory
                    }
                    else
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Only the direct subfolders of the repository are used, each folder's full name is the
        /// tag, and files lying directly in the repository are not collected.
        /// </summary>
        private void GetTagFilesFromSubfolders()
        {
            foreach (string subDir in this.mFileSystem.EnumerateDirectories(this.mParams.RepositoryPath.FullPath, SearchOption.TopDirectoryOnly))
            {
                this.mParams.Cancellation.ThrowIfCancellationRequested();

                var dirPath = DirectoryPath.Create(subDir);
                this.ProcessDirectoryAndSubdirectories(dirPath, dirPath.Name.Value);
            }
        }

        /// <summary>
        /// Groups keys by their name with all whitespace removed and lowercased. For example, "Red
        /// Car", "RedCar" and "red car" all share the key "redcar". In each group of two or more,
        /// the files of every name except the chosen one are appended to the chosen name's list,
        /// and those names are removed from the map.
        /// </summary>
        private void ProcessWhiteSpacesInNames()
        {
            Dictionary<string, List<string>> map = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Group tags by their name without whitespace
            foreach (string tagName in this.mTagNameFileInfosMap.Keys)
            {
                // \s strips tabs and other whitespace too, while GetOriginalEntryIndex splits
                // words only on spaces.
                string key = Regex.Replace(tagName, @"\s", string.Empty).ToLower();
                List<string> entries = null;
                if (!map.TryGetValue(key, out entries))
                {
                    entries = new List<string>();
                    map.Add(key, entries);
                }

                entries.Add(tagName);
            }

            // Removing keys from mTagNameFileInfosMap here is allowed because the loop walks the
            // separate grouping map.
            foreach (List<string> tagNameEntries in map.Values)
            {
                if (tagNameEntries.Count >= 2)
                {
                    // Get the index of the entry that is not subject for deletion
                    int originalEntryIndex = this.GetOriginalEntryIndex(tagNameEntries);

                    string originalEntry = tagNameEntries[originalEntryIndex];
                    List<IFileInfo> originalFiles = this.mTagNameFileInfosMap[originalEntry];
                    for (int i = 0; i < tagNameEntries.Count; i++)
                    {
                        // Skip the original entry (ie, add the files to this dictionary entry)
                        if (i != originalEntryIndex)
                        {
                            string entryToRemove = tagNameEntries[i];
                            List<IFileInfo> filesToRemove = this.mTagNameFileInfosMap[entryToRemove];
                            this.mTagNameFileInfosMap.Remove(entryToRemove);

                            if (filesToRemove.Count > 0)
                            {
                                originalFiles.AddRange(filesToRemove);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks which spelling survives a merge, trying rules from strictest to loosest and
        /// falling back to index 0. Empty words from repeated or leading spaces are dropped.
        /// </summary>
        private int GetOriginalEntryIndex(List<string> tagNameEntries)
        {
            // Look for the first entry with 3 or more words where all words start with an upper case letter
            int return_value = -1;
            // Rule 1 example: for ["red car blue", "Red Car Blue"], only index 1 has three or more
            // words that all start upper case.
            for (int i = 0; i < tagNameEntries.Count; i++)
            {
                string tagName = tagNameEntries[i];
                string[] words = tagName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 2)
                {
                    bool all_words_uppercased = words.All(w => Char.IsUpper(w[0]));
                    if (all_words_uppercased)
                    {
                        return_value = i;
                        break;
                    }
                }
            }

            if (return_value > -1)
            {
                return return_value;
            }

            // Look for the first entry with 3 or more words where the first word starts with an upper case letter
            for (int i = 0; i < tagNameEntries.Count; i++)
            {
                string tagName = tagNameEntries[i];
                string[] words = tagName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Rule 2 needs only the first of three or more words upper case, e.g. "Red car
                // blue".
                if (words.Length > 2 && Char.IsUpper(words.First()[0]))
                {
                    return_value = i;
                    break;
                }
            }

            if (return_value > -1)
            {
                return return_value;
            }

            // Look for the first entry with 3 or more words where the last word starts with an upper case letter
            for (int i = 0; i < tagNameEntries.Count; i++)
            {
                string tagName = tagNameEntries[i];
                string[] words = tagName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Rule 3 needs only the last of three or more words upper case, e.g. "red car
                // Blue".
                if (words.Length > 2 && Char.IsUpper(words.Last()[0]))
                {
                    return_value = i;
                    break;
                }
            }

            if (return_value > -1)
            {
                return return_value;
            }

            // Look for the first entry where the first word starts with an upper case letter
            for (int i = 0; i < tagNameEntries.Count; i++)
            {
                string tagName = tagNameEntries[i];
                string[] words = tagName.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // Rule 4 takes any word count, e.g. ["redcar", "Red car"] returns 1. The length
                // check skips a name made only of spaces, which splits into no words.
                if (words.Length > 0 && Char.IsUpper(words.First()[0]))
                {
                    return_value = i;
                    break;
                }
            }

            // If no rule matches, such as when every spelling is lowercase, the first entry of the
            // group survives.
            if (return_value == -1)
            {
                return_value = 0;
            }

            return return_value;
        }

        /// <summary>
        /// Gets or creates the list for tagName and appends to it, so repeated tag names accumulate
        /// files. Every file in the subtree is counted for progress, but only files with a model or
        /// image extension are added.
        /// </summary>
        private void ProcessDirectoryAndSubdirectories(DirectoryPath directoryPath, string tagName)
        {
            List<IFileInfo> filesList = null;
            if (!this.mTagNameFileInfosMap.TryGetValue(tagName, out filesList))
            {
                filesList = new List<IFileInfo>();
                this.mTagNameFileInfosMap.Add(tagName, filesList);
            }

            this.mFileSystem.SafelyEnumerateFiles(directoryPath.FullPath, SearchOption.AllDirectories, (finfo) =>
            {
                // Checking inside the callback lets cancellation stop a long recursive enumeration
                // partway through.
                this.mParams.Cancellation.ThrowIfCancellationRequested();

                this.mInfo.ProcessedFilesCount += 1;

                // HashSet.Add returns true only the first time a directory is seen.
                if (this.mProcessedDirectories.Add(finfo.DirectoryName))
                {
                    this.mInfo.ProcessedDirectoriesCount += 1;                    
                }

                this.mProgress.Report(this.mInfo);

                if (CanAdd(finfo))
                {
                    filesList.Add(finfo);
                }
            });
        }

        private async Task AddItemsToTagsAsync()
        {
            // New and existing tags are looked up among the parent tag and its descendants when a
            // parent is set, and otherwise across the whole container.
            IEnumerable<ITag> allTags = (this.mParentTag != null) ? this.mParentTag.DescendantsAndSelfBreadthFirst() : this.mTagsContainer.DescendantsAndSelfBreadthFirst();

            foreach (var kvp in this.mTagNameFileInfosMap)
            {
                this.mParams.Cancellation.ThrowIfCancellationRequested();

                var tagName = kvp.Key;
                var filesList = kvp.Value;

                // Uppercasing is applied only when the first character is lowercase, so the name
                // used for lookup and creation matches the created parent tag's style.
                if (this.mParams.Options.UppercaseFirstLetterInTagNames && char.IsLower(tagName[0]))
                {
                    tagName = StringUtil.UppercaseFirstChar(tagName);
                }

                // Matching ignores case, so the folder "cars" reuses an existing tag "Cars".
                var tag = allTags.FirstOrDefault(t => String.Equals(t.Name, tagName, StringComparison.OrdinalIgnoreCase));
                if (tag != null)
                {
                    var itemPathsFromTag = tag.GetTaggedItems().Select(i => i.FilePath.FullPath).ToHashSet(StringComparer.OrdinalIgnoreCase);
                    // Files already tagged with this tag are removed, so only new tagging is done
                    // and recorded. Paths are compared without case.
                    filesList.RemoveAll(f => itemPathsFromTag.Contains(f.FullName));
                }

                var items = filesList.Select(this.mItemsManager.GetItemFor).ToArray();
                // No items remain when no eligible files were found or all were already tagged. In
                // that case a tag is created only if it is missing and empty folders are allowed
                // to create tags.
                if (items.Length == 0)
                {
                    // Only add a tag without items if it doesn't exist yet and adding empty categories is selected
                    if (tag == null)
                    {
                        if (this.mParams.Options.CreateTagsFromFoldersWithoutItems)
                        {
                            tag = await this.mTagsManager.AddTagAsync(tagName, this.mParentTag).ConfigureAwait(false);
                            this.mOperationsFile.AddOperation(OperationData.Create(tag, tagAddedFromTool: true));

                            this.mInfo.AddedCategoriesCount += 1;
                            this.mProgress.Report(this.mInfo);
                        }

                    }
                    continue;
                }
                else
                {
                    // Passed into the operation record to mark whether this run created the tag.
                    bool tagWasCreated = false;
                    try
                    {
                        if (tag == null)
                        {
                            tag = await this.mTagsManager.AddTagAsync(tagName, this.mParentTag).ConfigureAwait(false);
                            tagWasCreated = true;

                            this.mInfo.AddedCategoriesCount += 1;
                            this.mProgress.Report(this.mInfo);
                        }

                        // Runs once per batch. It tags the batch, records each item's encoded
                        // path, and counts the tag once. It reports AddedFilesCount only when the
                        // distinct total has changed.
                        Func<IReadOnlyList<IBaseItem>, Task> action = async (batch) =>
                        {
                            var result = await this.mItemsManager.TagItemsAsync(batch, tag).ConfigureAwait(false);
                            foreach (var item in batch)
                            {
                                this.mCataloguedItemFullPathEnc.Add(item.FilePath.FullPathEnc);
                            }

                            if (this.mTagsWithAddedItemsIDs.Add(tag.ID))
                            {
                                this.mInfo.TagsWithAddedFilesCount += 1;
                            }

                            if (this.mInfo.AddedFilesCount != this.mCataloguedItemFullPathEnc.Count)
                            {
                                this.mInfo.AddedFilesCount = this.mCataloguedItemFullPathEnc.Count;
                                this.mProgress.Report(this.mInfo);
                            }
                        };

                        var batchProcessor = AsyncCollectionBatchProcessor.Create(CatalogueItemsAction.ItemsBatchSize, items, action, this.mParams.Cancellation);
                        await batchProcessor.ExecuteAsync().ConfigureAwait(false);

                        IEnumerable<string> itemsPaths = Enumerable.Empty<string>();
                        // On full success, every item path is recorded.
                        if (batchProcessor.IsSuccessful)
                        {
                            itemsPaths = items.Select(i => i.FilePath.FullPath);
                        }
                        else
                        {
                            if (batchProcessor.IsErrored)
                            {
                                Log.Error(batchProcessor.Exception, "Error while adding items to category");
                            }

                            // Otherwise only the first ProcessedItemsCount items are recorded. For
                            // example, 3000 processed out of 4500 records the first 3000 paths.
                            if (batchProcessor.ProcessedItemsCount > 0)
                            {
                                itemsPaths = items
                                    .Take(batchProcessor.ProcessedItemsCount)
                                    .Select(i => i.FilePath.FullPath);
                            }
                        }

                        // No operation is recorded when nothing was tagged.
                        if (itemsPaths.Any())
                        {
                            this.mOperationsFile.AddOperation(OperationData.Create(tag, itemsPaths, tagWasCreated));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Error while adding items to category");
                    }
                }
            }
        }

        /// <summary>
        /// A file qualifies when its extension is in either the model set or the image set.
        /// </summary>
        private bool CanAdd(IFileInfo finfo)
        {
            return this.mModelExtensions.Contains(finfo.Extension) ||
                this.mImageExtensions.Contains(finfo.Extension);
        }
    }
}
