/*
 * Applies a set of tags to a set of items as an undoable action and can revert it. ExecuteAsync
 * first resolves conflicting tags through ItemsTaggingPolicy and keeps the resolved set, so
 * RedoAsync reapplies that same set without resolving again. TagItemsCoreAsync tags items one at a
 * time through TryAddTagsNoThrowAsync and counts how many succeed and fail. It records each
 * TagItemsResult, and the item it came from, in two index-aligned sequences. UndoAsync removes
 * every tag from the items, then walks those aligned sequences to reapply the affected tags.
 * Execute or Redo must run before Undo, because Undo does nothing while no results are stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.Model.Items.AddAssetTags {
    internal class AddAssetTagsAction : IUndoAction {
        // PRIVATE FIELDS
        private static readonly Connecter.UndoActionInfo msAcionInfo = new Connecter.UndoActionInfo( "Tag assets" );

        private readonly IItemsManager mItemsManager;

        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

        /// <summary>
        /// Not readonly because ExecuteAsync replaces it with the conflict-resolved tags, which
        /// Redo and Undo then use.
        /// </summary>
        private IEnumerable<ITag> mTags;

        private readonly IEnumerable<IBaseItem> mItems;

        /// <summary>
        /// Index-aligned with mTagResultItems: the result at position i came from the item at
        /// position i.
        /// </summary>
        private IEnumerable<TagItemsResult> mTagResults;

        private IEnumerable<IBaseItem> mTagResultItems = Enumerable.Empty<IBaseItem>();

        // OTHER PROPERTIES
        public UndoActionInfo ActionInfo {
            get {
                return msAcionInfo;
            }
        }

        // CONSTRUCTOR
        public AddAssetTagsAction(
            IItemsManager itemsManager,
            IPopupNotificationsQueue popupNotificationQueue,
            AddAssetTagsActionParams prms ) {

            mItemsManager = itemsManager;
            mPopupNotificationsQueue = popupNotificationQueue;
            mTagResults = Enumerable.Empty<TagItemsResult>();

            mTags = prms.Tags;
            mItems = prms.Items;
        }

        // PUBLIC METHODS
        public async Task<AddAssetTagsActionResult> ExecuteAsync() {
            // Conflict resolution happens only here, so a later redo reuses exactly these resolved
            // tags.
            this.mTags = await( ItemsTaggingPolicy.ResolveConflictingTagsAsync( this.mTags ).ConfigureAwait( false ) );
            var result = await ( TagItemsCoreAsync( this.mItems, this.mTags ).ConfigureAwait( false ) );
            this.mTagResults = result.TagItemsResults;
            return result;
        }
        // IMPLEMENTATION OF Connecter.IUndoAction
        async Task IUndoAction.RedoAsync() {
            var addTagsResult = await ( TagItemsCoreAsync( this.mItems, this.mTags ).ConfigureAwait( false ) );
            this.mTagResults = addTagsResult.TagItemsResults;
        }

        // IMPLEMENTATION OF Connecter.IUndoAction
        async Task IUndoAction.UndoAsync() {
            // Empty when no item was tagged successfully, or after an earlier undo cleared it; a
            // second undo in a row is therefore a no-op.
            if ( this.mTagResults.IsEmpty() ) {
                return;
            }

            //  remove tags
            foreach ( var tag in this.mTags ) {
                // One untag call per tag, covering the whole item set at once.
                await ( this.mItemsManager.UntagItemsAsync( this.mItems, tag ).ConfigureAwait( false ) );
            }

            //  restore previous tagging for affected items
            try {
                // Results hold entries only for items whose tagging fully succeeded, and each
                // affected tag is reapplied only to the item its result came from.
                foreach ( var pair in this.mTagResults.Zip( this.mTagResultItems, ( tagResult, item ) => new { tagResult, item } ) ) {
                    // Each tag change reported by the tagging result is applied back to that
                    // single item, one call per change.
                    foreach ( var tagChange in pair.tagResult.AffectedTagsInHierarchy ) {
                        await ( this.mItemsManager.TagItemsAsync( new[] { pair.item }, tagChange.Tag ).ConfigureAwait( false ) );
                    }
                }

                // Cleared only after every restore call succeeds; on an exception it keeps its
                // value.
                this.mTagResults = Enumerable.Empty<TagItemsResult>();
            }
            catch ( Exception ex ) {
                Log.Error(
                    ex,
                    "Error while trying to restore affected categories state while redoing {0}",
                    this.GetType().Name );
            }
        }

        // PRIVATE METHODS
        private async Task<AddAssetTagsActionResult> TagItemsCoreAsync(
        IEnumerable<IBaseItem> items,
        IEnumerable<ITag> tags ) {

            var tagggedItemsResults = new List<TagItemsResult>();
            var taggedResultItems = new List<IBaseItem>();
            int failedTaggingsCount = 0;
            int successfulTaggingsCount = 0;

            foreach ( var item in items ) {
                // Items are tagged one after another, and this call reports failure as a value
                // rather than throwing.
                AddTagsNoThrowResult result = await( this.TryAddTagsNoThrowAsync( item, tags ).ConfigureAwait( false ) );

                if ( result.HasFailed ) {
                    failedTaggingsCount++;
                } else {
                    successfulTaggingsCount++;
                    // A failed item contributes nothing here, even if some of its tags were
                    // applied before the failure.
                    tagggedItemsResults.AddRange( result.TagItemsResults );
                    // Adds the item once per result to keep the two lists aligned; for example, an
                    // item tagged with 3 tags gives 3 results and 3 copies of the item.
                    taggedResultItems.AddRange( result.TagItemsResults.Select( r => item ) );
                }
            }

            if ( failedTaggingsCount > 0 ) {
                // Only reached when at least one item failed; fully successful runs show no
                // notification.
                this.NotifyUserForFailedActions( items, failedTaggingsCount );
            }
            // Set here, while the matching results are stored by the callers from the returned
            // object.
            this.mTagResultItems = taggedResultItems;
            var taggingActionResult = new AddAssetTagsActionResult( 
                successfulTaggingCouint: successfulTaggingsCount, 
                failedTaggingsCount: failedTaggingsCount, 
                tagItemsResults: tagggedItemsResults );
            return taggingActionResult;
        }

        /// <summary>
        /// All-or-nothing per item: if any tag call throws, the results gathered so far are dropped
        /// and Failed is returned.
        /// </summary>
        private async Task<AddTagsNoThrowResult> TryAddTagsNoThrowAsync( IBaseItem item, IEnumerable<ITag> tags ) {
            try {
                var tagResults = new List<TagItemsResult>();

                foreach ( var tag in tags ) {
                    var tagItemResult = await ( this.mItemsManager.TagItemsAsync( new[] { item }, tag ).ConfigureAwait( false ) );
                    tagResults.Add( tagItemResult );
                }
                return AddTagsNoThrowResult.Successful( tagResults );
            }
            catch ( Exception ) {
                return AddTagsNoThrowResult.Failed();
            }
        }
        private void NotifyUserForFailedActions( IEnumerable<IBaseItem> items, int failedActionsCount ) {
            // Counts the items again to choose the message; for example, 5 failures out of 5 items
            // gives the full-failure text, and 2 out of 5 gives the partial one.
            if ( failedActionsCount == items.Count() ) {
                mPopupNotificationsQueue.PushNotification( "Sorry... adding tags failed" );
            } else {
                mPopupNotificationsQueue.PushNotification( "Sorry... adding tags to some assets failed" );
            }
        }
    }
} // namespace block end
