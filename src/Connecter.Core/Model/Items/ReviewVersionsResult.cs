/*
 * Reports the overall outcome of reviewing versions along with the per-version results. The
 * factories cover success, failure with per-version details, an unexpected error, and a versions
 * download directory that is not set or is missing. All factories except Failed and Succesful pass
 * an empty sequence, so results are never null when created through them. The public constructor
 * accepts any pairing of status and results.
 */
using Connecter.Model.Items;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.Items
{
    public class ReviewVersionsResult
    {
        /// <summary>
        /// Keeps the per-version results so callers can see which versions failed, unlike
        /// FailedWithUnexpectedError.
        /// </summary>
        public static ReviewVersionsResult Failed(IEnumerable<ReviewVersionResult> reviewVersionResults)
        {
            return new ReviewVersionsResult(ReviewVersionsStatus.Failed, reviewVersionResults);
        }

        public static ReviewVersionsResult FailedWithUnexpectedError()
        {
            return new ReviewVersionsResult(ReviewVersionsStatus.FailedWithUnexpectedError, Enumerable.Empty<ReviewVersionResult>());
        }

        public static ReviewVersionsResult Succesful(IEnumerable<ReviewVersionResult> reviewVersionResults)
        {
            return new ReviewVersionsResult(ReviewVersionsStatus.Successful, reviewVersionResults);
        }

        public static ReviewVersionsResult VersionDownloadsDirectoryNotSet()
        {
            return new ReviewVersionsResult(ReviewVersionsStatus.VersionDownloadsDirectoryNotSet, Enumerable.Empty<ReviewVersionResult>());
        }

        public static ReviewVersionsResult VersionDownloadsDirectoryMissing()
        {
            return new ReviewVersionsResult(ReviewVersionsStatus.VersionDownloadsDirectoryMissing, Enumerable.Empty<ReviewVersionResult>());
        }

        public ReviewVersionsStatus Status { get; private set; }
        public IEnumerable<ReviewVersionResult> ReviewVersionResults { get; private set; }

        public ReviewVersionsResult(ReviewVersionsStatus status, IEnumerable<ReviewVersionResult> reviewVersionResults)
        {
            Status = status;
            ReviewVersionResults = reviewVersionResults;
        }
    }
}
