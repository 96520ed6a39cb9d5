/*
 * Result types for tagging: AddAssetTagsActionResult totals the per-item outcomes of one run, and
 * AddTagsNoThrowResult reports a single item's outcome as a value instead of an exception.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items.AddAssetTags {
    internal class AddAssetTagsActionResult {
        // PUBLIC PROPERTIES
        public int FailedTagginsCount { get; private set; }
        public int SuccessfulTaggingsCount { get; private set; }
        public IEnumerable<TagItemsResult> TagItemsResults { get; private set; }

        // OTHER PUBLIC PROPERTIES
        public bool HaveAllTaggingFailed {
            get {
                // Also true for an empty item list, where both counts are 0.
                return this.SuccessfulTaggingsCount == 0;
            }
        }

        // CONSTRUCTORS
        public AddAssetTagsActionResult(
            int successfulTaggingCouint,
            int failedTaggingsCount,
            IEnumerable<TagItemsResult> tagItemsResults ) {

            this.SuccessfulTaggingsCount = successfulTaggingCouint;
            this.FailedTagginsCount = failedTaggingsCount;
            this.TagItemsResults = tagItemsResults;
        }
    }

    internal class AddTagsNoThrowResult {
        // PUBLIC PROPERTIES
        public bool IsSuccessful { get; private set; }
        public IEnumerable<TagItemsResult> TagItemsResults { get; private set; }

        // OTHER PUBLIC PROPERTIES
        public bool HasFailed {
            get {
                return !this.IsSuccessful;
            }
        }

        /// <summary>
        /// Private, so instances come only from Failed or Successful, which keep IsSuccessful and
        /// TagItemsResults consistent.
        /// </summary>
        private AddTagsNoThrowResult() { }

        public static AddTagsNoThrowResult Failed() {
            // Failed results carry an empty sequence, so callers can enumerate TagItemsResults
            // without a null check.
            return new AddTagsNoThrowResult { IsSuccessful = false, TagItemsResults = Enumerable.Empty<TagItemsResult>() };
        }

        public static AddTagsNoThrowResult Successful( IEnumerable<TagItemsResult> tagItemResults ) {
            return new AddTagsNoThrowResult { IsSuccessful = true, TagItemsResults = tagItemResults };
        }
    }
}
