/*
 * Turns a folder dropped on the tags tree into a new tag and tags the folder's items with it.
 * Execute asks the user whether to create the tag, reading the dialog's flag as whether to include
 * child repositories. It then creates the tag at the drop position and waits briefly for its tree
 * node to appear so the node can show progress. Finally the repository is enumerated and its items
 * are tagged in batches. All services are taken from the tree view model given to the constructor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.ViewModels.Tags
{
    internal class CompleteRepositoryDropAction
    {
        private readonly TagsTreeViewModel mTagsTreeViewModel;
        private readonly ITagsManager mTagsManager;
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IItemTypeSystem mItemsTypeSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly ITagsApplicationService mTagsApplicationService;

        private readonly CompleteRepositoryDropActionParams mParams;

        /// <summary>
        /// The tree view model is dereferenced at once, so it must not be null; the params are
        /// stored as given and read only later.
        /// </summary>
        public CompleteRepositoryDropAction(TagsTreeViewModel tagsTreeViewMode, CompleteRepositoryDropActionParams prms)
        {
            mTagsTreeViewModel = tagsTreeViewMode;
            mTagsManager = mTagsTreeViewModel.TagsManager;
            mItemsManager = mTagsTreeViewModel.ItemsManager;
            mMessageDialog = mTagsTreeViewModel.MessageDialog;
            mItemsTypeSystem = mTagsTreeViewModel.ItemsTypeSystem;
            mSettingsManager = mTagsTreeViewModel.SettingsManager;
            mTagsApplicationService = mTagsTreeViewModel.TagsApplicationService;

            mParams = prms;
        }

        /// <summary>
        /// Being async void, nothing can await or observe this call, so every exception, including
        /// one from the tagging step, ends in the catch below and is only logged.
        /// </summary>
        public async void Execute()
        {
            try
            {
                // fetch info from user
                MessageDialogResult askResult = await AskUserToCreateTagAsync();
                if (askResult == MessageDialogResult.Yes)
                {
                    // The result's flag, set by the "Include files from subfolders" checkbox,
                    // becomes includeChildRepositories.
                    await AddNewTagAsync(askResult.Flag).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while handling drop of folder node");
            }
        }

        private async Task AddNewTagAsync(bool includeChildRepositories)
        {
            AddTagResult addTagResult = await CreateNewTagFromRepositoryAsync();
            // A canceled add skips all later work, so nothing is tagged.
            if (!addTagResult.IsCanceled)
            {
                var tag = addTagResult.Tag;
                var newTagVM = await TryGetNewTagVMAsync(tag);
                if (newTagVM != null)
                {
                    // The node may be missing after the retries; tagging still runs, just without
                    // a progress indicator.
                    newTagVM.StartProcessing();
                    newTagVM.EnsureVisible();
                }

                try
                {
                    await TagItemsFromRepositoryAsync(tag, includeChildRepositories);
                }
                finally
                {
                    // Runs even when tagging throws, so the node's processing state is cleared
                    // before the exception reaches Execute.
                    if (newTagVM != null)
                        newTagVM.StopProcessing();
                }
            }
        }

        private async Task<MessageDialogResult> AskUserToCreateTagAsync()
        {
            var options = MessageDialogOptions.YesNoQuestion(
                "Create tag from folder?",
                new MessageDialogFlagOptions(
                    "Include files from subfolders",
                    UIControlHorizontalAlignment.Center));

            return await mMessageDialog.ShowDialogAsync(options).ConfigureAwait(false);
        }

        /// <summary>
        /// Polls up to three times for the tree node wrapping the new tag. Each miss, including the
        /// third, is followed by a 100 ms delay, so a node that never appears returns null after
        /// about 300 ms.
        /// </summary>
        private async Task<TagTreeNodeViewModel> TryGetNewTagVMAsync(ITag newTag)
        {
            TagTreeNodeViewModel newTagVM = null;
            for (int i = 0; i < 3; i++)
            {
                newTagVM = mTagsTreeViewModel.FindNodeByTagObject(newTag);
                if (newTagVM == null)
                    await Task.Delay(TimeSpan.FromMilliseconds(100));
                else
                    break;
            }
            return newTagVM;
        }

        private async Task<AddTagResult> CreateNewTagFromRepositoryAsync()
        {
            AddTagResult addTagResult = null;
            // AtTarget makes the new tag a child of the drop target, and no drop target makes it a
            // root tag. Otherwise it becomes a sibling of the target.
            if (mParams.TargetInsertPosition == InsertionPosition.AtTarget)
            {
                ITag tagParent = mParams.DropTargetVM.WrappedObject;
                addTagResult = await mTagsApplicationService
                    .AddTagAsync(mParams.Repository.Name.Value, tagParent);
            }
            else if (mParams.DropTargetVM == null)
            {
                addTagResult = await mTagsApplicationService
                    .AddTagAsync(mParams.Repository.Name.Value, null);
            }
            else
            {
                var tagAtTarget = mParams.DropTargetVM.WrappedObject;
                addTagResult = await mTagsApplicationService
                    .AddTagAsync(mParams.Repository.Name.Value, tagAtTarget.Parent);

                // The sibling is first added under the target's parent and only then moved, so a
                // canceled add leaves nothing to move.
                if (!addTagResult.IsCanceled)
                {
                    await mTagsManager.MoveTagAsync(
                        addTagResult.Tag,
                        tagAtTarget,
                        moveBefore: (mParams.TargetInsertPosition == InsertionPosition.Before));
                }
            }

            return addTagResult;
        }

        private async Task TagItemsFromRepositoryAsync(ITag tag, bool includeChildRepositories)
        {
            // The type list and the ignore list, read from global settings, filter the files and
            // folders that enumeration returns.
            var options = new RepositoryEnumerationOptions(
                includeChildRepositories,
                FilesFilter.FromString(mItemsTypeSystem.GlobalFileTypesList),
                FilesFilter.FromString(mSettingsManager.GlobalFolderNamesIgnoreList));

            // Items are collected and passed to TagItemsAsync in groups, with 100 as the batch
            // size argument; for 250 items, two batches would be sent during enumeration and the
            // last 50 only at finalization.
            var asyncBatch = AsyncBatchProcessor.Create<IBaseItem>(100, async batch => await mItemsManager.TagItemsAsync(batch, tag).ConfigureAwait(false));

            await mItemsManager.EnumerateItemsFromRepositoryAsync(
                mParams.Repository.DirectoryPath,
                options,
                items => asyncBatch.AddRangeNoThrowAsync(items)).ConfigureAwait(false);

            // needed to flush remaining items
            await asyncBatch.FinalizeBatchAsync().ConfigureAwait(false);
        }
    }
}
