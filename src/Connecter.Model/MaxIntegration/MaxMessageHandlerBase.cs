/*
 * Base for handlers of one kind of incoming message. CanHandle matches the message by the fixed
 * type constant and by the subclass's MessageName. Handle casts the content and puts the
 * subclass's ProcessMessageContentAsync on a static queue, with error logging attached. Subclasses
 * then call the protected helpers to attach image previews to an item, to make sure an asset
 * folder belongs to a repository, and to tag the item with categories. Previews are split by
 * whether they sit in the integration buffer directory. Buffer files are copied under new names,
 * stored in the database and then deleted; other previews are linked in place and can be hidden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Integration;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.Threading;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.MaxIntegration
{
    public abstract class MaxMessageHandlerBase<TMessageContent> : IMessageHandler
       where TMessageContent : class
    {
        /// <summary>
        /// Compared with Message.Type ignoring case, so any casing of this text is accepted.
        /// </summary>
        private const string MessageType = "3dsmax_message";
        /// <summary>
        /// Static in a generic class, so each closed TMessageContent type gets its own queue,
        /// shared by all handler instances of that type.
        /// </summary>
        private static readonly AsyncDelegateQueue mAsyncHandlersQueue = new AsyncDelegateQueue();
        protected readonly ITagsManager mTagsManager;
        protected readonly IFileSystem mFileSystem;
        protected readonly IItemsManager mItemsManager;
        protected readonly ISettingsManager mSettingsManager;
        protected readonly ICurrentStateService mCurrentStateService;
        protected readonly IRepositoriesManager mRepositoriesManager;
        protected readonly IItemPreviewsManager mItemPreviewsManager;
        protected readonly IMessageDialog mMessageDialog;

        protected MaxMessageHandlerBase(IFileSystem fileSystem,
                                        ITagsManager tagsManager,
                                        IItemsManager itemsManager,
                                        ISettingsManager settingsManager,
                                        ICurrentStateService currentStateService,
                                        IRepositoriesManager repositoriesManager,
                                        IItemPreviewsManager itemPreviewsManager,
                                        IMessageDialog messageDialog)
        {
            mFileSystem = fileSystem;
            mTagsManager = tagsManager;
            mItemsManager = itemsManager;
            mSettingsManager = settingsManager;
            mItemPreviewsManager = itemPreviewsManager;
            mRepositoriesManager = repositoriesManager;
            mCurrentStateService = currentStateService;
            mMessageDialog = messageDialog;
        }

        /// <summary>
        /// Supplied by each subclass; CanHandle compares it with Message.Name ignoring case.
        /// </summary>
        protected abstract string MessageName { get; }

        public bool CanHandle(Message message)
        {
            // Both the type and the name must match; a matching type with another name is left to
            // other handlers.
            return string.Equals(message.Type, MessageType, StringComparison.OrdinalIgnoreCase) &&
                   string.Equals(message.Name, MessageName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The same content type is reported for every body version.
        /// </summary>
        public Type ExpectedContentBodyType(int bodyVersion)
        {
            return typeof(TMessageContent);
        }

        /// <summary>
        /// Returns null unless a subclass overrides it.
        /// </summary>
        public virtual Type ExpectedResponseToBodyType(int bodyVersion)
        {
            return null;
        }

        public void Handle(Message message)
        {
            // The `as` cast gives null when the content is not a TMessageContent, and that null is
            // passed on to ProcessMessageContentAsync.
            var messageContent = message.Content as TMessageContent;

            mAsyncHandlersQueue.Enqueue(() => ProcessMessageContentAsync(messageContent),
                ex =>
                {
                    // Every failure is logged, but only a UserException, after any
                    // AggregateException wrapping is removed, is also shown to the user.
                    Log.Error(ex, "Error while handling max message {0}", message.Name);
                    var unwrapAggregateException = ex.UnwrapAggregateException();

                    var userException = unwrapAggregateException as UserException;
                    if (userException != null)
                    {
                        mMessageDialog.ShowErrorAsync(unwrapAggregateException.Message);
                    }
                });
        }

        protected abstract Task ProcessMessageContentAsync(TMessageContent content);

        protected async Task AddPreviewsToItemAsync(IBaseItem item, Preview[] previews, bool autoHidePreviews, bool removeOldPreviews)
        {
            // With an empty array nothing is added, and old custom previews are removed only when
            // removeOldPreviews is set.
            if (previews.Length == 0)
            {
                if (removeOldPreviews)
                {
                    await mItemPreviewsManager.DeleteAllCustomImagePreviewsAsync(item).ConfigureAwait(false);
                }
            }
            else
            {
                var processResult = ProcessPreviews(previews);

                // In Filesystem mode, if any preview lies in the integration buffer, the whole
                // batch is rejected: the buffer files are deleted and no old preview is removed,
                // nor is any preview added.
                if (mSettingsManager.ImageStorageMode == ImageStorageMode.Filesystem &&
                    processResult.PreviewsInIntegrationBuffer.Count > 0)
                {
                    await mMessageDialog.ShowErrorAsync("Storing previews in Connecter's database is not supported").ConfigureAwait(false);
                    mFileSystem.DeleteFilesAsync(processResult.PreviewsInIntegrationBuffer.Select(p => p.FullPath).ToArray());
                }
                else
                {
                    // Old previews are deleted before the new ones are added, so the new ones are
                    // not removed along with them.
                    if (removeOldPreviews)
                    {
                        await mItemPreviewsManager.DeleteAllCustomImagePreviewsAsync(item).ConfigureAwait(false);
                    }

                    if (processResult.PreviewsInIntegrationBuffer.Count > 0)
                    {
                        await ProcessPreviewsInIntegrationBuffer(item, processResult.PreviewsInIntegrationBuffer).ConfigureAwait(false);
                    }

                    if (processResult.OtherPreviews.Count > 0)
                    {
                        await ProcessPreviewsNotInIntegrationBuffer(item, autoHidePreviews, processResult.OtherPreviews).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Holds the two groups that ProcessPreviews splits the input into. Each input preview
        /// lands in exactly one list.
        /// </summary>
        private class ProcessPreviewsResult
        {
            public readonly List<Preview> OtherPreviews;
            public readonly List<Preview> PreviewsInIntegrationBuffer;

            public ProcessPreviewsResult()
            {
                PreviewsInIntegrationBuffer = new List<Preview>();
                OtherPreviews = new List<Preview>();
            }
        }

        private async Task ProcessPreviewsNotInIntegrationBuffer(IBaseItem item, bool autoHidePreviews,
                                                                 IReadOnlyList<Preview> previews)
        {
            // Link mode stores references to the files where they are, so these files are kept and
            // not deleted afterwards.
            await AddPreviews(item, previews, ImageStorageMode.Link).ConfigureAwait(false);

            if (autoHidePreviews)
            {
                // Each preview path is resolved to its item, and items already hidden are skipped
                // so only visible ones are sent to HideItemsAsync.
                var previewItems = previews.Select(p => mItemsManager.GetItemFor(p.FullPath)).Where(prv => !prv.IsHidden).ToArray();
                // Errors from the whole call and each failed per-item result are logged
                // separately; a failed hide does not affect the previews already added.
                mItemsManager.HideItemsAsync(previewItems).ContinueOnDefaultContext()
                             .OnError(x => Log.Error(x, "exception while trying to hide item"))
                             .WhenDone(results =>
                                 {
                                     foreach (ItemCommandResult itemCommandResult in results.Where(r => r.IsFailed))
                                     {
                                         Log.Error(itemCommandResult.Exception, "exception while trying to hide item {0}",
                                                   itemCommandResult.Item.FilePath);
                                     }
                                 });
            }
        }

        private async Task ProcessPreviewsInIntegrationBuffer(IBaseItem item, IReadOnlyList<Preview> previews)
        {
            // Buffer previews are stored in the database first and only then removed from disk,
            // because the database copy replaces the file.
            await AddPreviews(item, previews, ImageStorageMode.Database).ConfigureAwait(false);
            mFileSystem.DeleteFilesAsync(previews.Select(p => p.FullPath).ToArray());
        }

        private async Task AddPreviews(IBaseItem item, IReadOnlyList<Preview> previews, ImageStorageMode storageMode)
        {
            var previewFilePaths = previews.Select(aprv => aprv.FullPath).ToArray();
            var addPreviewResult = await
                         mItemPreviewsManager.AddCustomImagePreviewsAsync(item, previewFilePaths.ToFilePaths(), storageMode, true).ConfigureAwait(false);

            // With three previews, one failure logs the "with errors" line plus the detailed
            // message; three failures log only the detailed message.
            var failures = addPreviewResult.FailedPreviews.Count();
            if (failures == 0)
            {
                Log.Debug("image previews were added to asset");
            }
            else
            {
                if (failures != previews.Count)
                {
                    Log.Error("image previews were added to asset, but with errors");
                }

                Log.Error(addPreviewResult.FailedPreviews.BuildErrorMessage(previewFilePaths.ToFilePaths()));
            }
        }

        private ProcessPreviewsResult ProcessPreviews(Preview[] previews)
        {
            var result = new ProcessPreviewsResult();

            var intBuffDirectory = mSettingsManager.IntegrationBufferDirectory;
            foreach (var preview in previews)
            {
                // A preview counts as buffered only when its directory equals the configured
                // buffer directory; any other location goes to OtherPreviews.
                if (preview.DirectoryPath == intBuffDirectory)
                {
                    result.PreviewsInIntegrationBuffer.Add(preview);
                }
                else
                {
                    result.OtherPreviews.Add(preview);
                }
            }

            var urisToBeDeleted = new List<string>();
            foreach (var preview in result.PreviewsInIntegrationBuffer)
            {
                // Gives the copy a unique name in the same directory, e.g. a .png preview becomes
                // MaxGenerated_ followed by a new GUID string and .png.
                var fileName = string.Format("MaxGenerated_{0}{1}",
                                        GuidGenerator.NewStringGuid(true),
                                        preview.FilePath.FileExtension);
                var newFileFullPath = Path.Combine(preview.DirectoryPath.FullPath, fileName);

                // After a successful copy the original is queued for deletion and the preview is
                // pointed at the copy. If the copy fails, the preview keeps its original path and
                // still stays in the buffer group.
                if (TryCopyPreview(preview.FullPath, newFileFullPath))
                {
                    urisToBeDeleted.Add(preview.FullPath);
                    preview.FullPath = newFileFullPath;
                }
            }
            // Only originals whose copy succeeded are deleted here.
            mFileSystem.DeleteFilesAsync(urisToBeDeleted);

            return result;
        }

        /// <summary>
        /// Returns false both when CopyFile reports failure and when it throws; each case gets its
        /// own log entry.
        /// </summary>
        private bool TryCopyPreview(string fileFullPath, string newFileFullPath)
        {
            try
            {
                if (mFileSystem.CopyFile(fileFullPath, newFileFullPath))
                {
                    return true;
                }

                Log.Error("Copying preview {0} failed.", fileFullPath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to copy preview {0}", fileFullPath);
            }
            return false;
        }

        /// <summary>
        /// Returns false on "No" and Cancel; only "Yes" adds the folder as a root repository.
        /// Selecting the new repository is dispatched through BeginInvoke and is not awaited.
        /// </summary>
        protected async Task<bool> EnsureAssetDirectoryIsContainedAsync(string assetDirectory)
        {
            // The path is turned into a directory path before the check, so the repositories are
            // matched against a folder and not a file.
            var assetDirPath = StringUtil.ToDirectoryPath(assetDirectory);
            if (!mRepositoriesManager.ContainsPath(assetDirPath))
            {
                var userResult = await mMessageDialog.ShowQuestionAsync("Asset exported to Connecter. Add folder?",
                    "Yes", "No", cancelButtonText: "Cancel").ConfigureAwait(false);

                // Both "No" and Cancel end here, and no repository is added.
                if (userResult != MessageDialogResult.Yes)
                {
                    return false;
                }

                IRepository repository = null;
                repository = await mRepositoriesManager.AddRootRepositoryAsync(assetDirPath).ConfigureAwait(false);
                mCurrentStateService.BeginInvoke(() => { mCurrentStateService.SelectedRepository = repository; });
            }

            return true;
        }

        /// <summary>
        /// When removeFromCategories is set, the item first loses every tag it has, so afterwards
        /// it carries only the requested categories.
        /// </summary>
        protected async Task AddItemToCategoriesAsync(IBaseItem bitem, Category[] categories, bool removeFromCategories)
        {
            if (removeFromCategories)
            {
                await mItemsManager.UntagItemFromAllTagsAsync(bitem).ConfigureAwait(false);
            }

            if (categories.Any())
            {
                // The set removes duplicate IDs before the tags are looked up.
                var guids = new HashSet<Guid>(categories.Select(c => c.ID.ToGuid()));
                var categoriesResult = await mTagsManager.GetTagsByGuidsAsync(guids).ConfigureAwait(false);
                var allCategories = categoriesResult;
                // Each chosen category is tagged in its own call, one after another, with a
                // one-item array.
                foreach (var category in GetCategoriesToAddItem(allCategories, guids))
                {
                    var items = new[] { bitem };
                    await mItemsManager.TagItemsAsync(items, category).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Collects the distinct tree roots of the fetched tags and walks each tree, so a selected
        /// tag's position relative to other selected tags can be checked.
        /// </summary>
        private IEnumerable<ITag> GetCategoriesToAddItem(IEnumerable<ITag> allCategories, HashSet<Guid> guids)
        {
            var result = new HashSet<ITag>();
            // Tags sharing a root yield that root once, so each tree is walked only once.
            var rootTags = new HashSet<ITag>(allCategories.Cast<Tag>().Select(t => t.TreeRoot));
            foreach (var rootTag in rootTags)
            {
                var categories = new List<Tag>();
                GetCategoriesFromBranch((Tag)rootTag, guids, categories);
                result.AddRange(categories);
            }

            return result;
        }

        /// <summary>
        /// Depth-first walk. When a selected tag is reached, its direct parent is taken out of the
        /// list so the more specific tag replaces it. With A and its child B selected, A is added,
        /// then removed when B is added, leaving [B]. With A and its grandchild C selected but not
        /// B, the result is [A, C], because only the direct parent is removed.
        /// </summary>
        private void GetCategoriesFromBranch(Tag tag, HashSet<Guid> guids, List<Tag> categories)
        {
            if (guids.Contains(tag.Guid))
            {
                if (tag.Parent != null)
                {
                    categories.Remove(tag.Parent);
                }
                categories.Add(tag);
            }

            foreach (var ctg in tag.Children)
            {
                GetCategoriesFromBranch(ctg, guids, categories);
            }
        }
    }
}
