/*
 * Per-item outcome of a tag replacement. The constructor is private, so instances come only from
 * the Failed and Successful factories.
 */
namespace Connecter.Model.Items.ReplaceAssetTags
{
    using System.Collections.Generic;
    using System.Linq;
    using Connecter.Model.BusinessObjects;

    internal class ReplaceAssetTagsResult
    {
        private ReplaceAssetTagsResult()
        {
        }

        /// <summary>
        /// A failure carries no item and no removed tags; both stay null. TagItemsResults is an
        /// empty sequence, so it can be enumerated without a null check.
        /// </summary>
        public static ReplaceAssetTagsResult Failed() =>
            new ReplaceAssetTagsResult
            {
                IsSuccessful = false, TagItemsResults = Enumerable.Empty<TagItemsResult>()
            };

        public static ReplaceAssetTagsResult Successful(
            IBaseItem item,
            IEnumerable<ITag> removedTags,
            IEnumerable<TagItemsResult> tagItemResults) =>
            new ReplaceAssetTagsResult
            {
                Item = item, IsSuccessful = true, TagItemsResults = tagItemResults, RemovedTags = removedTags
            };

        public IBaseItem Item { get; private set; }

        /// <summary>
        /// Always the negation of IsSuccessful.
        /// </summary>
        public bool HasFailed => !this.IsSuccessful;

        public bool IsSuccessful { get; private set; }

        public IEnumerable<ITag> RemovedTags { get; private set; }

        public IEnumerable<TagItemsResult> TagItemsResults { get; private set; }
    }
}
