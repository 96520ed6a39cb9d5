using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;
using JetBrains.Annotations;

namespace Connecter.Model.Items.ReplaceAssetTags
{
    /// <summary>
    /// An action that replaces Tags from items
    /// </summary>
    internal class ReplaceAssetTagsAction : IUndoAction
    {
        /// <summary>
        /// The <see cref="UndoActionInfo"/> for instances of this class
        /// </summary>
        private static readonly UndoActionInfo msAcionInfo = new UndoActionInfo("Replace Tags");

        /// <summary>
        /// The <see cref="IItemsManager"/> to use for tagging/untagging
        /// </summary>
        private readonly IItemsManager mItemsManager;

        /// <summary>
        /// The <see cref="ITag"/>s to replace item Tags with
        /// </summary>
        private IEnumerable<ITag> mTags;

        /// <summary>
        /// The <see cref="IBaseItem"/>s to have their <see cref="ITag"/>s replaced
        /// </summary>
        private readonly IEnumerable<IBaseItem> mItems;

        /// <summary>
        /// The <see cref="ReplaceAssetTagsActionResult"/> to store the internal changes
        /// </summary>
        [CanBeNull]
        private ReplaceAssetTagsActionResult mResult;

        #region Implementation of IAction

        /// <inheritdoc />
        public UndoActionInfo ActionInfo => msAcionInfo;

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="ReplaceAssetTagsAction"/>
        /// </summary>
        /// <param name="itemsManager">The <see cref="IItemsManager"/> to use for tagging/untagging</param>
        /// <param name="prms">The <see cref="ReplaceAssetTagsParams"/> with information about the operation</param>
        public ReplaceAssetTagsAction(IItemsManager itemsManager, ReplaceAssetTagsParams prms)
        {
            mItemsManager = itemsManager;
            mTags = prms.Tags;
            mItems = prms.Items;
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Executes the <see cref="ReplaceAssetTagsAction"/> asynchronously
        /// </summary>
        /// <returns>A <see cref="ReplaceAssetTagsActionResult"/> for the operation</returns>
        public async Task<ReplaceAssetTagsActionResult> ExecuteAsync()
        {
            // Conflicts are resolved once here and the result is stored back into mTags, so
            // RedoAsync reuses the resolved set without resolving it again.
            mTags = await ItemsTaggingPolicy.ResolveConflictingTagsAsync(mTags)
                .ConfigureAwait(continueOnCapturedContext: false);

            mResult = await ReplaceTagsCoreAsync(mItems, mTags).ConfigureAwait(continueOnCapturedContext: false);

            return mResult;
        }

        #endregion

        #region Implementation of IAction

        /// <inheritdoc />
        async Task IUndoAction.RedoAsync()
        {
            // Recomputes the differences from each item's tags as they are now, using the already
            // resolved mTags, and replaces the previous result.
            mResult = await ReplaceTagsCoreAsync(mItems, mTags).ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <inheritdoc />
        async Task IUndoAction.UndoAsync()
        {
            // With no stored result, undo does nothing. This covers an action that never ran and a
            // second undo after a completed one.
            if (mResult != null) {
                try {
                    foreach (ReplaceAssetTagsResult replaceTagsResult in mResult.ReplaceTagsResults) {
                        foreach (TagItemsResult tagItemsResult in replaceTagsResult.TagItemsResults) {
                            // Removes the tag this action added, then re-applies the hierarchy
                            // tags that adding it had affected.
                            await mItemsManager.UntagItemsAsync(new[] { replaceTagsResult.Item }, tagItemsResult.Tag)
                                .ConfigureAwait(continueOnCapturedContext: false);
                            foreach (TagItemsChange tagItemsChange in tagItemsResult.AffectedTagsInHierarchy)
                            {
                                await mItemsManager.TagItemsAsync(new[] {replaceTagsResult.Item}, tagItemsChange.Tag)
                                    .ConfigureAwait(continueOnCapturedContext: false);
                            }
                        }
                    }

                    // Removed tags are restored only after every added tag has been undone for all
                    // items.
                    foreach (ReplaceAssetTagsResult replaceTagsResult in mResult.ReplaceTagsResults) {
                        foreach (ITag t in replaceTagsResult.RemovedTags) {
                            await mItemsManager.TagItemsAsync(new[] {replaceTagsResult.Item}, t)
                                .ConfigureAwait(continueOnCapturedContext: false);
                        }
                    }

                    // The result is cleared only when every step succeeded. After an exception it
                    // is kept, so a later undo repeats all steps.
                    mResult = null;
                } catch (Exception ex) {
                    // Errors are logged, not rethrown, so a failed undo does not propagate to the
                    // caller.
                    Log.Error(ex, "Error while trying to restore affected categories state while redoing {0}",
                        GetType().Name);
                }
            }
        }

        #endregion
        
        /// <summary>
        /// Replaces the Tags from specified items
        /// </summary>
        /// <param name="items">The <see cref="IBaseItem"/>s to have their <see cref="ITag"/>s replaced</param>
        /// <param name="tags">The <see cref="ITag"/>s to replace item Tags with</param>
        /// <returns>A <see cref="ReplaceAssetTagsActionResult"/> for the operation</returns>
        private async Task<ReplaceAssetTagsActionResult> ReplaceTagsCoreAsync(IEnumerable<IBaseItem> items, IEnumerable<ITag> tags) {
            var resultList = new List<ReplaceAssetTagsResult>();
            int failed = 0, successful = 0;

            foreach (IBaseItem item in items) {
                // One item failing does not stop the others. For example, 5 items with 2 failures
                // give successful 3, failed 2, and 3 entries in the list.
                ReplaceAssetTagsResult result =  await TryReplaceTagsNoThrowAsync(item, tags)
                    .ConfigureAwait(continueOnCapturedContext: false);

                if (result.IsSuccessful) {
                    // Only successful items are stored, so undo touches only those items.
                    resultList.Add(result);
                    successful++;
                } else {
                    failed++;
                }
            }

            return new ReplaceAssetTagsActionResult(successful, failed, resultList);
        }

        private async Task<ReplaceAssetTagsResult> TryReplaceTagsNoThrowAsync(IBaseItem item, IEnumerable<ITag> tags) {
            // Set differences against the item's current tags. For example, item tags {A, B} and
            // new tags {B, C} give removed {A} and added {C}; B is left alone.
            IEnumerable<ITag> removedTags = item.GetTags().Except(tags);
            IEnumerable<ITag> addedTags = tags.Except(item.GetTags());
            try {
                var tagItemResults = new List<TagItemsResult>();
                // New tags are added before old ones are removed. Each TagItemsResult is kept so
                // that undo can restore the parent tags it changed.
                foreach (ITag t in addedTags) {
                    TagItemsResult tagResult = await mItemsManager.TagItemsAsync(new [] { item }, t)
                        .ConfigureAwait(continueOnCapturedContext: false);

                    tagItemResults.Add(tagResult);
                }

                foreach (ITag t in removedTags) {
                    await mItemsManager.UntagItemsAsync(new [] { item }, t)
                        .ConfigureAwait(continueOnCapturedContext: false);
                }

                return ReplaceAssetTagsResult.Successful(item, removedTags, tagItemResults);
            } catch (Exception) {
                return ReplaceAssetTagsResult.Failed();
            }
        }
    }
}
