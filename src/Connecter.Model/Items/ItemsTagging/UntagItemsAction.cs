/*
 * Removes one tag from a set of items as an undoable step. ExecuteAsync and RedoAsync untag
 * through the items manager. UndoAsync re-tags and keeps the returned TagItemsResult, which a
 * later RedoAsync uses to re-apply each tag listed in its AffectedTagsInHierarchy after untagging.
 * Errors from untagging or re-tagging show an error dialog and are rethrown, while failures while
 * re-applying affected tags are only logged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.Model.BusinessObjects;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.Model.Items.ItemsTagging
{
    /// <summary>
    /// Class UntagItemsAction
    /// </summary>
    internal class UntagItemsAction : IUndoAction
    {
        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly ITag mTag;
        private readonly IEnumerable<IBaseItem> mItems;
        /// <summary>
        /// Null until UndoAsync succeeds, so a redo with no prior undo skips the restore step; each
        /// undo overwrites it.
        /// </summary>
        private TagItemsResult mTagResult;

        /// <summary>
        /// Static, so every untag action returns the same info object.
        /// </summary>
        private static readonly UndoActionInfo msAcionInfo = new UndoActionInfo("Untag assets");
        public UndoActionInfo ActionInfo { get { return msAcionInfo; } }

        public UntagItemsAction(IItemsManager itemsManager, IMessageDialog messageDialog, UntagItemsActionParams prms)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mTag = prms.Tag;
            mItems = prms.Items;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                await mItemsManager.UntagItemsAsync(mItems, mTag).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                mMessageDialog.ShowErrorAsync(ex, "Could not untag items.\nSomething went very wrong ...");
                throw;
            }
        }

        /// <summary>
        /// Used only by UndoAsync; unlike the untag paths, it also logs before showing the dialog
        /// and rethrowing.
        /// </summary>
        private async Task<TagItemsResult> TagItemsCoreAsync(IEnumerable<IBaseItem> items, ITag tag)
        {
            try
            {
                return await mItemsManager.TagItemsAsync(items, tag).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while tagging items");
                mMessageDialog.ShowErrorAsync(ex, "Could not tag items.\nSomething went very wrong ...");
                throw;
            }
        }

        async Task IUndoAction.RedoAsync()
        {
            try
            {
                await mItemsManager.UntagItemsAsync(mItems, mTag).ConfigureAwait(false);

                //Restore the state of the categories directly affected by the add action
                if (mTagResult != null)
                {
                    try
                    {
                        // Re-tags all items with each affected tag in turn; the first failure
                        // stops the loop, and later tags are not re-applied.
                        foreach (TagItemsChange affectedTag in mTagResult.AffectedTagsInHierarchy)
                        {
                            await mItemsManager.TagItemsAsync(mItems, affectedTag.Tag).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Swallowed so the untag itself still counts as redone.
                        Log.Error(ex, "Error while trying to restore affected categories state while redoing {0}", GetType().Name);
                    }
                }
            }
            catch (Exception ex)
            {
                mMessageDialog.ShowErrorAsync(ex, "Could not untag items.\nSomething went very wrong ...");
                throw;
            }
        }

        async Task IUndoAction.UndoAsync()
        {
            // A failed re-tag throws before the assignment, leaving the previous result in place.
            mTagResult = await TagItemsCoreAsync(mItems, mTag).ConfigureAwait(false);
        }
    }
}
