/*
 * Factory methods create one result per validation outcome, and each result pairs a
 * GenerateItemPreviewsWithStudioStatus with a user-facing message. Only Successful carries no
 * message. The not-available-on-disk cases use the FileContentNotAvailableOnDisk status, while
 * access failures and missing or inaccessible content use Failed.
 * ToFailedGenerateItemPreviewsWithStudioResult turns a failed result into a generation result.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios
{
    /// <summary>
    /// Represents the result of validating an asset and a studio.
    /// See <see cref="ValidateAssetAndStudioAction"/>.
    /// </summary>
    internal class ValidateAssetAndStudioResult
    {
        // -- Factory methods --

        public static ValidateAssetAndStudioResult Successful()
        {
            return new ValidateAssetAndStudioResult(GenerateItemPreviewsWithStudioStatus.Successful);
        }

        public static ValidateAssetAndStudioResult CannotAccessFile()
        {
            return new ValidateAssetAndStudioResult(
                GenerateItemPreviewsWithStudioStatus.Failed, 
                "Error while reading asset content!");
        }

        public static ValidateAssetAndStudioResult CannotAccessStudioFile()
        {
            return new ValidateAssetAndStudioResult(
                GenerateItemPreviewsWithStudioStatus.Failed,
                "Error while reading preview studio content!");
        }

        public static ValidateAssetAndStudioResult FileContentMissingOrNotAccessible()
        {
            return new ValidateAssetAndStudioResult(
                GenerateItemPreviewsWithStudioStatus.Failed,
                "Asset content is missing or not accessible!");
        }

        /// <summary>
        /// This factory uses a dedicated status instead of Failed, so callers can tell content that
        /// is not on disk apart from a read error.
        /// </summary>
        public static ValidateAssetAndStudioResult FileContentNotAvailableOnDisk()
        {
            return new ValidateAssetAndStudioResult(
                GenerateItemPreviewsWithStudioStatus.FileContentNotAvailableOnDisk, 
                "The content of the asset is not available on disk");
        }

        public static ValidateAssetAndStudioResult StudioContentMissingOrNotAccessible()
        {
            return new ValidateAssetAndStudioResult(
                GenerateItemPreviewsWithStudioStatus.Failed,
                "Preview studio content is missing or not accessible!");
        }

        /// <summary>
        /// The studio case shares the FileContentNotAvailableOnDisk status with the asset case, so
        /// the status alone does not show whether the asset or the studio is affected.
        /// </summary>
        public static ValidateAssetAndStudioResult StudioContentNotAvailableOnDisk()
        {
            return new ValidateAssetAndStudioResult(
                GenerateItemPreviewsWithStudioStatus.FileContentNotAvailableOnDisk,
                "The content of the asset is not available on disk");
        }

        // -- Properties --

        public bool IsSuccessful
        {
            // This is true only for the Successful status; both Failed and
            // FileContentNotAvailableOnDisk count as unsuccessful.
            get { return Status == GenerateItemPreviewsWithStudioStatus.Successful; }
        }

        public string ErrorMessage { get; private set; }

        public GenerateItemPreviewsWithStudioStatus Status { get; private set; }

        // -- Constructor --

        public ValidateAssetAndStudioResult(GenerateItemPreviewsWithStudioStatus status, string errorMessage = null)
        {
            Status = status;
            ErrorMessage = errorMessage;
        }

        // -- Public Methods --

        public GenerateItemPreviewsWithStudioResult ToFailedGenerateItemPreviewsWithStudioResult()
        {
            // The original status is carried over, so a not-on-disk outcome stays distinguishable
            // from a plain failure in the generation result.
            return GenerateItemPreviewsWithStudioResult.FailedWithStatus(ErrorMessage, Status);
        }
    }
}
