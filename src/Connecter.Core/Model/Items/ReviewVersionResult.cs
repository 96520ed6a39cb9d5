/*
 * Holds the outcome of reviewing a version as a status. Only the Succesful factory also sets the
 * revision file path. The constructor is public, so callers can pass any status directly and get
 * no path.
 */
using Connecter.IO;

namespace Connecter.Model.Items
{
    public class ReviewVersionResult
    {
        public static ReviewVersionResult Failed()
        {
            return new ReviewVersionResult(ReviewVersionStatus.FailedWithUnexpectedError);
        }
        public static ReviewVersionResult Cancelled()
        {
            return new ReviewVersionResult(ReviewVersionStatus.Canelled);
        }
        public static ReviewVersionResult Succesful(FilePath revisionFilePath)
        {
            return new ReviewVersionResult(ReviewVersionStatus.Successful) { RevisionFilePath = revisionFilePath };
        }
        public static ReviewVersionResult WithMissingContent()
        {
            return new ReviewVersionResult(ReviewVersionStatus.MissingFileContent);
        }

        public bool IsSuccessful => Status == ReviewVersionStatus.Successful;
        /// <summary>
        /// This is left at its default value for every status except the one set by Succesful, so
        /// read it only when IsSuccessful is true.
        /// </summary>
        public FilePath RevisionFilePath { get; private set; }
        public ReviewVersionStatus Status { get; private set; }

        public ReviewVersionResult(ReviewVersionStatus status)
        {
            Status = status;
        }
    }
}
