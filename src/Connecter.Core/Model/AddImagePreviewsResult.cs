/*
 * Carries the outcome of adding image previews to one item: the item, the previews that were
 * produced, and the paths that failed, each with a status.
 */
using System.Collections.Generic;

namespace Connecter.Model
{
    public class AddImagePreviewsResult
    {
        public BusinessObjects.IBaseItem Item { get; private set; }
        public IEnumerable<BusinessObjects.IImagePreview> Previews { get; private set; }
        public IEnumerable<FailedPreviewResult> FailedPreviews { get; private set; }

        /// <summary>
        /// Stores the given references as they are, with no null checks.
        /// </summary>
        public AddImagePreviewsResult(
            BusinessObjects.IBaseItem item,
            IEnumerable<BusinessObjects.IImagePreview> previews,
            IEnumerable<FailedPreviewResult> failedPreviewResults)
        {
            Item = item;
            Previews = previews;
            FailedPreviews = failedPreviewResults;
        }
    }
}
