/*
 * Read-only summary of a tag replacement run: success and failure counts plus the per-item
 * results.
 */
namespace Connecter.Model.Items.ReplaceAssetTags
{
    using System.Collections.Generic;
    
    internal class ReplaceAssetTagsActionResult
    {
        public ReplaceAssetTagsActionResult(int successfulTaggingCouint, int failedTaggingsCount, IEnumerable<ReplaceAssetTagsResult> replaceTagsResults)
        {
            this.SuccessfulTaggingsCount = successfulTaggingCouint;
            this.FailedTagginsCount = failedTaggingsCount;
            this.ReplaceTagsResults = replaceTagsResults;
        }

        /// <summary>
        /// Depends only on the success count. For example, 0 successful with 3 failed gives true,
        /// and 0 with 0 also gives true.
        /// </summary>
        public bool HaveAllTaggingFailed => this.SuccessfulTaggingsCount == 0;

        public int FailedTagginsCount { get; private set; }

        public int SuccessfulTaggingsCount { get; private set; }

        public IEnumerable<ReplaceAssetTagsResult> ReplaceTagsResults { get; private set; }
    }
}
