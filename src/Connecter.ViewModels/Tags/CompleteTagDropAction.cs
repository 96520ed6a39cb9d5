/*
 * Completes a drag-and-drop of one or more tags onto a tree node. Execute checks the AddChildTag
 * permission, turns the dragged tags into tree nodes, marks every involved node as processing, and
 * moves the tags one at a time through the tags manager. Each tag yields one result, and
 * ProcessResults turns any failures into a single error dialog. Tags that match the drop target or
 * have no tree node are skipped, but they still count as failures.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.Tags
{
    internal class CompleteTagDropAction
    {
        private readonly TagsTreeViewModel mTagsTreeViewModel;
        private readonly ITagsManager mTagsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly CompleteTagDropActionParams mParams;

        /// <summary>
        /// One entry per dragged tag. Successful is the only outcome that does not count as a
        /// failure.
        /// </summary>
        private enum MoveTagToNewParentResult
        {
            Successful,
            FailedWithUnexptectedError,
            DropTargetSameAsDraggedTag,
            DraggedTagViewModelNotFound
        }


        public CompleteTagDropAction(TagsTreeViewModel tagsTreeViewMode, CompleteTagDropActionParams prms)
        {
            this.mTagsTreeViewModel = tagsTreeViewMode;
            this.mTagsManager = mTagsTreeViewModel.TagsManager;
            this.mMessageDialog = mTagsTreeViewModel.MessageDialog;
            this.mParams = prms;
        }


        /// <summary>
        /// The method is async void, so every exception must be caught here. Anything thrown,
        /// including by the permission check or by ProcessResults, is logged and shown with the
        /// all-tags message.
        /// </summary>
        public async void Execute()
        {
            try
            {
                this.mTagsTreeViewModel.PermissionsManager.VerifyPermissions(TagPermissions.AddChildTag);

                ITag dropTargetTag = mParams.DropTargetVM.WrappedObject;

                List<TagTreeNodeViewModel> draggedTagViewModels = new List<TagTreeNodeViewModel>();
                List<MoveTagToNewParentResult> results = new List<MoveTagToNewParentResult>();

                // The results list may already hold failures from skipped tags before any move
                // starts.
                GetTagViewModels(dropTargetTag, draggedTagViewModels, results);
                mParams.DropTargetVM.StartProcessing();

                foreach (TagTreeNodeViewModel draggedTagVM in draggedTagViewModels)
                {
                    draggedTagVM.StartProcessing();
                }

                try
                {
                    // Moves are awaited one after another, in the order of DraggedTags, so a later
                    // move sees the tree as the earlier ones left it.
                    foreach (TagTreeNodeViewModel draggedTagVM in draggedTagViewModels)
                    {
                        MoveTagToNewParentResult result = await MoveTagToNewParentAsync(dropTargetTag, draggedTagVM);
                        results.Add(result);
                    }
                    ProcessResults(results);
                }
                finally
                {
                    mParams.DropTargetVM.StopProcessing();
                    foreach (TagTreeNodeViewModel draggedTagVM in draggedTagViewModels)
                    {
                        draggedTagVM.StopProcessing();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex, "Error while handling CompleteDropAction");
                mMessageDialog.ShowErrorAsync(ex, GetErrorMessageForAllTags());
            }
        }


        /// <summary>
        /// Splits the dragged tags into nodes that can be moved and skip results that are added to
        /// results. A tag equal to the drop target can't be moved into or beside itself.
        /// </summary>
        private void GetTagViewModels(ITag dropTargetTag, List<TagTreeNodeViewModel> draggedTagViewModels, List<MoveTagToNewParentResult> results)
        {
            foreach (ITag draggedTag in mParams.DraggedTags)
            {
                if (dropTargetTag.Equals(draggedTag))
                {
                    results.Add(MoveTagToNewParentResult.DropTargetSameAsDraggedTag);
                    continue;
                }

                TagTreeNodeViewModel draggedTagVM = mTagsTreeViewModel.FindNodeByTagObject(draggedTag);
                if (draggedTagVM == null)
                {
                    results.Add(MoveTagToNewParentResult.DraggedTagViewModelNotFound);
                    continue;
                }

                draggedTagViewModels.Add(draggedTagVM);
            }
        }


        /// <summary>
        /// Edit mode is switched off during the move and restored only on success. A failure is
        /// logged on the thread pool and returned as a result instead of being thrown, so the
        /// remaining tags still get moved.
        /// </summary>
        private async Task<MoveTagToNewParentResult> MoveTagToNewParentAsync(ITag dropTargetTag, TagTreeNodeViewModel draggedTagVM)
        {
            bool wasSelected = draggedTagVM.IsSelected;
            if (wasSelected)
            {
                draggedTagVM.IsSelected = false;
            }
            bool wasInEditMode = draggedTagVM.IsInEditMode;
            draggedTagVM.IsInEditMode = false;
            try
            {
                // Inside makes the dragged tag a child of the target. Any other position becomes a
                // sibling move, where only Before places it ahead of the target; every other
                // value, such as After, passes false.
                if (mParams.TargetInsertPosition == InsertionPosition.Inside)
                {
                    await mTagsManager.AddChildTagAsync(dropTargetTag, draggedTagVM.Tag);
                }
                else
                {
                    bool before = mParams.TargetInsertPosition == InsertionPosition.Before;
                    await mTagsManager.MoveTagAsync(draggedTagVM.Tag, dropTargetTag, before);
                }

                draggedTagVM.IsInEditMode = wasInEditMode;
                draggedTagVM.RefershContainingCollectionViews();

                return MoveTagToNewParentResult.Successful;
            }
            catch (System.Exception ex)
            {
                System.Exception copy = ex;
                Task.Run(() => Log.Error(copy, "Error while moving tag to new parent"));
                return MoveTagToNewParentResult.FailedWithUnexptectedError;
            }
        }


        /// <summary>
        /// Failures are counted as every non-successful result, skips included. For example, with 3
        /// dragged tags where one is the target and two move, fails is 1 of 3, so the "some tags"
        /// message is shown; if all 3 fail, the "all tags" message is shown.
        /// </summary>
        private void ProcessResults(IReadOnlyList<MoveTagToNewParentResult> results)
        {
            int successes = results.Count(s => s == MoveTagToNewParentResult.Successful);
            int fails = results.Count - successes;
            if (fails > 0)
            {
                // DraggedTags is enumerated again here by Count().
                bool allFailed = fails == this.mParams.DraggedTags.Count();
                if (allFailed)
                {
                    mMessageDialog.ShowErrorAsync(GetErrorMessageForAllTags());
                }
                else
                {
                    mMessageDialog.ShowErrorAsync(GetErrorMessageForSomeTags());
                }
            }
        }


	    /// <summary>
	    /// With a single dragged tag, this message and the "some tags" one are worded the same.
	    /// </summary>
	    private string GetErrorMessageForAllTags()
	    {
            bool isSingleTag = mParams.DraggedTags.Count() == 1;
            if (isSingleTag)
            {
                return "Could not move tag" +
                       "\nSomething went very wrong...";
		    }

            return "Could not move tags" +
                   "\nSomething went very wrong...";
        }


        private string GetErrorMessageForSomeTags()
        {
            bool isSingleTag = mParams.DraggedTags.Count() == 1;
            if (isSingleTag)
            {
                return "Could not move tag" +
                       "\nSomething went very wrong...";
            }

            return "Could not move some tags" +
                   "\nSomething went very wrong...";
        }
    }
}
