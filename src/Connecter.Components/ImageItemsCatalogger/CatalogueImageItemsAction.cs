/*
 * Scans repository folders for image files, reads the keywords stored in each file, turns each
 * keyword into a tag path and tags the matching items with that path, creating tags where needed.
 * ExecuteAsync runs on a pool thread: it builds the extension filter once, then for each
 * repository fills a shared map from tag path to files and tags the files in that map. Every tag
 * creation and tagging is written to the operations file. The sets, the map and the progress
 * object are kept for the whole run, so counts add up across repositories and earlier map entries
 * are visited again on later passes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.ImageItemsCatalogger
{
  internal class CatalogueImageItemsAction
  {
    /// <summary>
    /// Number of items handed to each TagItemsAsync call on the items manager.
    /// </summary>
    private const int ItemsBatchSize = 500;
    /// <summary>
    /// Root tag under which keyword paths are placed when their first segment matches no existing
    /// tag. It is never treated as ignored, and it gets an icon when created.
    /// </summary>
    private const string ParentTagName = "Imported keywords";
    private readonly IFileSystem mFileSystem;
    private readonly ITagsManager mTagsManager;
    private readonly IItemsManager mItemsManager;
    private readonly IRootTagsContainer mRootTagsContainer;
    private readonly IImageFilesManager mImageFilesManager;
    private readonly IProgress<IImageItemsCataloggerProgressInfo> mProgress;
    private readonly OperationsFile mOperationsFile;
    /// <summary>
    /// IDs of tags this action created, so each tagging operation can record whether its tag was
    /// new.
    /// </summary>
    private readonly HashSet<long> mTagIDsAddedFromTool;
    /// <summary>
    /// Lets TagsWithAddedFilesCount count each tag once, however many batches or groups reach it.
    /// </summary>
    private readonly HashSet<long> mTagsWithAddedItemsIDs;
    /// <summary>
    /// AddedFilesCount is the size of this set, so an item tagged under several tags counts once.
    /// </summary>
    private readonly HashSet<FilePath> mCataloguedItemPaths;
    private readonly HashSet<DirectoryPath> mProcessedDirectories;
    private readonly DictionaryOfList<TagPath, IFileInfo> mTagPathFileInfoListMap;
    private FilesFilter mImageFilesIncludeFilter;
    private readonly CatalogueImageItemsActionParams mParams;
    private readonly CatalogueImageItemsActionProgressInfo mInfo;

    private ImageItemsCatalogueOptions Options
    {
      get
      {
        return mParams.Options;
      }
    }

    public CatalogueImageItemsAction(IFileSystem fileSystem, ITagsManager tagsManager, IItemsManager itemsManager, IRootTagsContainer tagsContainer, IImageFilesManager imageFilesManager, IProgress<IImageItemsCataloggerProgressInfo> progress, OperationsFile operationsFile, CatalogueImageItemsActionParams prms)
    {
      mFileSystem = fileSystem;
      mTagsManager = tagsManager;
      mItemsManager = itemsManager;
      mRootTagsContainer = tagsContainer;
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

    /// <summary>
    /// The token is passed to Task.Run and is checked per repository, per file and per tag group,
    /// so cancelling ends the task with an OperationCanceledException.
    /// </summary>
    public Task ExecuteAsync()
    {
      return Task.Run(async () =>
     {
       InitializeFilesFilter();
       foreach (DirectoryPath repositoryPath in mParams.RepositoryPaths)
       {
         mParams.Cancellation.ThrowIfCancellationRequested();
         GetTagFilesPairs(repositoryPath);
         await AddItemsToTagsAsync().ConfigureAwait(false);
       }
     }, mParams.Cancellation);
    }

    private void InitializeFilesFilter()
    {
      mImageFilesIncludeFilter = FilesFilter.AddExtensionsToFilter(mImageFilesIncludeFilter, Options.ImageFileExtensions.Select(e => e.Value));
    }

    private void GetTagFilesPairs(DirectoryPath directoryPath)
    {
      var option = Options.IncludeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
      mFileSystem.SafelyEnumerateFiles(directoryPath.FullPath, mImageFilesIncludeFilter, mParams.FoldersExcludeFilter, option, GetTagFilesPairsForFile);
    }

    private void GetTagFilesPairsForFile(IFileInfo fileInfo)
    {
      mParams.Cancellation.ThrowIfCancellationRequested();
      var path = fileInfo.FullName.ToFilePath();
      // HashSet.Add is true only for the first file seen in a directory, so each directory is
      // counted once.
      if (mProcessedDirectories.Add(path.DirectoryPath))
      {
        mInfo.ProcessedDirectoriesCount += 1;
        ReportProgress();
      }
      // Files whose extension cannot yield keywords are skipped and are not counted as processed.
      if (mImageFilesManager.CanGetKeywordsForExtension(path.FileExtension))
      {
        // A file whose keywords cannot be read is logged and left uncounted, and enumeration goes
        // on with the next file.
        try
        {
          ReadMetadataFromFileResult<IEnumerable<string>> readMetadataFromFileResult = mImageFilesManager.GetKeywords(path);
          IEnumerable<string> keywords = readMetadataFromFileResult.Value;
          foreach (string keyword in keywords)
            ProcessKeywordFromFile(fileInfo, keyword);
          mInfo.ProcessedFilesCount += 1;
          ReportProgress();
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error while processing files for tags from keywords");
        }
      }
    }

    /// <summary>
    /// Splits a keyword into path segments and normalises them. With separator '|' and both options
    /// set, "new york|central park" becomes ["new york","central park"], then ["New york","Central
    /// park"], then ["Newyork","Centralpark"]. Capitalising runs before spaces are removed.
    /// </summary>
    private void ProcessKeywordFromFile(IFileInfo fileInfo, string keyword)
    {
      var keywords = new List<string>();
      if (Options.TagPathSeparator.HasValue)
      {
        var arr = keyword.ToStringArray(Options.TagPathSeparator.Value);
        keywords.AddRange(arr);
      }
      else
      {
        keywords.Add(keyword);
      }
      if (Options.UppercaseFirstLetterInTagNames)
      {
        for (int i = 0; i < keywords.Count; i++)
          keywords[i] = keywords[i].UppercaseFirstChar();
      }
      if (Options.IgnoreWhitespaceInNames)
      {
        for (int i = 0; i < keywords.Count; i++)
          keywords[i] = keywords[i].Replace(" ", string.Empty).Trim();
      }
      // Files whose keywords normalise to the same path are grouped under one key.
      mTagPathFileInfoListMap.AddOrUpdate(new TagPath(keywords), fileInfo);
    }

    /// <summary>
    /// For each grouped path, files that the existing tag already holds are dropped, so a rerun
    /// does not tag them again. The tag is looked up or created only if files remain. A null tag
    /// means the path is ignored, and the group is skipped. A failure in one group is logged and
    /// the loop moves on.
    /// </summary>
    private async Task AddItemsToTagsAsync()
    {
      foreach (var entry in mTagPathFileInfoListMap)
      {
        mParams.Cancellation.ThrowIfCancellationRequested();
        var tagPath = entry.Key;
        var files = entry.Value;
        var tag = mRootTagsContainer.FindByPath(tagPath);
        if (tag != null)
        {
          // Paths are compared case-insensitively against each file's FullName.
          var itemPathsFromTag = tag.GetTaggedItems().Select(i => i.FilePath.FullPath).ToHashSet(StringComparer.OrdinalIgnoreCase);
          files.RemoveAll(f => itemPathsFromTag.Contains(f.FullName));
        }
        if (files.Count <= 0)
          continue;
        try
        {
          var items = files.Select(mItemsManager.GetItemFor).ToArray();
          if (tag == null)
          {
            tag = await TryGetOrCreateTagByPathAsync(tagPath).ConfigureAwait(false);
          }
          if (tag == null)
            continue;
          await TagItemsAsync(tag, items).ConfigureAwait(false);
          continue;
        }
        catch (Exception ex)
        {
          Log.Error(ex, "Error while adding items to tag");
        }
      }
    }

    /// <summary>
    /// Tags the items in batches of ItemsBatchSize. After each batch the callback updates the
    /// catalogued set and the counters. On full success every path is recorded. Otherwise only the
    /// first ProcessedItemsCount paths are recorded: for 1200 items, a ProcessedItemsCount of 1000
    /// records the first 1000.
    /// </summary>
    private async Task TagItemsAsync(ITag tag, IReadOnlyList<IBaseItem> items)
    {
      var processedItemPaths = new Func<IReadOnlyList<IBaseItem>, Task>(async batch =>
      {
        await mItemsManager.TagItemsAsync(batch, tag).ConfigureAwait(false);
        foreach (var item in batch)
          this.mCataloguedItemPaths.Add(item.FilePath);
        if (mTagsWithAddedItemsIDs.Add(tag.ID))
        {
          mInfo.TagsWithAddedFilesCount += 1;
          ReportProgress();
        }
        // Reports only when the distinct count actually changed.
        if (mInfo.AddedFilesCount != mCataloguedItemPaths.Count)
        {
          mInfo.AddedFilesCount = mCataloguedItemPaths.Count;
          ReportProgress();
        }
      });
      var batchProcessor = AsyncCollectionBatchProcessor.Create(ItemsBatchSize, items, processedItemPaths, mParams.Cancellation);
      await batchProcessor.ExecuteAsync().ConfigureAwait(false);
      var itemOperationsForTag = Enumerable.Empty<string>();
      if (batchProcessor.IsSuccessful)
        itemOperationsForTag = items.Select(i => i.FilePath.FullPath);
      else
      {
        if (batchProcessor.IsErrored)
          Log.Error(batchProcessor.Exception, "Error while adding items to tags");
        if (batchProcessor.ProcessedItemsCount > 0)
          itemOperationsForTag = items.Take(batchProcessor.ProcessedItemsCount).Select(i => i.FilePath.FullPath);
      }
      // Nothing is written when no item was tagged.
      if (itemOperationsForTag.Any())
        mOperationsFile.AddOperation(OperationData.Create(tag, itemOperationsForTag, mTagIDsAddedFromTool.Contains(tag.ID)));
    }

    /// <summary>
    /// If the first segment names an existing tag, the remaining segments are walked under it and
    /// missing children are created. Otherwise the path is re-rooted, so "Places|Paris" becomes
    /// "Imported keywords|Places|Paris", and the walk starts from that root, creating it if absent.
    /// An ignored segment returns null, but tags already created for earlier segments stay.
    /// </summary>
    private async Task<ITag> TryGetOrCreateTagByPathAsync(TagPath tagPath)
    {
      if (tagPath.Count == 0)
        return null;
      string name;
      ITag parent = Model.TagsExtensions.FindTagByName(mRootTagsContainer, name = tagPath.First(), true);
      if (parent != null)
      {
        if (tagPath.Count > 1)
        {
          int count = 1;
          while (count < tagPath.Count)
          {
            var path = tagPath[count];
            if (IsTagIgnored(path))
            {
              return null;
            }
            
            ITag subtag = parent.GetChildByName(path.Name, true);
            if (subtag == null)
            {
              subtag = await AddTagAsync(path.Name, parent).ConfigureAwait(false);
            }
            parent = subtag;
            ++count;
          }
        }
        return parent;
      }
      // Only the first segment's name is checked before re-rooting. Deeper segments are checked
      // during the walk.
      if (IsTagIgnored(name))
        return null;
      tagPath = tagPath.InsertRootTag(ParentTagName);
      parent = Model.TagsExtensions.FindTagByName(mRootTagsContainer, name = tagPath.First(), true);
      // A null parent here creates the root tag at the top level.
      if (parent == null)
        parent = await AddTagAsync(name, parent).ConfigureAwait(false);
      if (tagPath.Count <= 1)
      {
        return parent;
      }
                
      int index = 1;
      while (index < tagPath.Count)
      {
        var path = tagPath[index];
        if (IsTagIgnored(path))
        {
          return null;
        }
        
        ITag subtag = parent.GetChildByName(path.Name, true);
        if (subtag == null)
        {
          subtag = await AddTagAsync(path.Name, parent).ConfigureAwait(false);
        }
        parent = subtag;
        ++index;
      }
      return parent;
    }

    /// <summary>
    /// The root name is exempt. Other names match the ignore list case-insensitively.
    /// </summary>
    private bool IsTagIgnored(string tagName)
    {
      if (tagName == ParentTagName)
        return false;
      return Options.IgnoredTags.Contains(tagName, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Ignore entries that contain the separator are compared as whole paths, after the root tag is
    /// stripped. The entry "Places|Paris" therefore matches "Imported keywords|Places|Paris". If no
    /// such entry matches, the check falls back to the path's own Name.
    /// </summary>
    private bool IsTagIgnored(TagPath tagPath)
    {
      if (tagPath.Count == 1 && tagPath.Name == ParentTagName)
        return false;
      char? tagPathSeparator = Options.TagPathSeparator;
      if (tagPathSeparator.HasValue)
      {
        char separator = Options.TagPathSeparator.Value;
        foreach (var t in Options.IgnoredTags)
        {
          if (t.Contains(separator))
          {
            TagPath ignoredTagPath = new TagPath(StringUtil.ToStringArray(t, separator));
            TagPath other = tagPath;
            if (
                    tagPath.First() == ParentTagName
                )
            {
              other = tagPath.RemoveRoot();
            }
            if (ignoredTagPath.EqualsCaseInsensitive(other))
              return true;
          }
        }
      }
      return this.IsTagIgnored(tagPath.Name);
    }


    /// <summary>
    /// Creates the tag and records the creation. The ID is remembered so later tagging operations
    /// on this tag are flagged as new.
    /// </summary>
    private async Task<ITag> AddTagAsync(string name, ITag parent)
    {
      var tag = await mTagsManager.AddTagAsync(name, parent).ConfigureAwait(false);
      if (string.Equals(tag.Name, ParentTagName))
        await mTagsManager.UpdateTagIconAsync(tag, TagIcon.OnTagOnly("CategoryIcon28"), false);
      mOperationsFile.AddOperation(OperationData.Create(tag, true));
      mTagIDsAddedFromTool.Add(tag.ID);
      mInfo.AddedTagsCount += 1;
      ReportProgress();
      return tag;
    }

    /// <summary>
    /// The same progress object is reported each time, with its counters changed in place.
    /// </summary>
    private void ReportProgress()
    {
      mProgress.Report(mInfo);
    }
  }
}
