/*
 * Reports the outcome of fetching a version's file content: success with the bytes, cancellation,
 * missing content or an unexpected failure. ContentBytes is set only by Successful and is null for
 * every other factory.
 */
using Connecter.Common;

namespace Connecter.Model.Items
{
    public class GetVersionFileContentResult : IVersionControlActionResult
    {
        public static GetVersionFileContentResult Failed()
        {
            return new GetVersionFileContentResult(null, GetVersionFileContentStatus.FailedWithUnexpectedError);
        }

        public static GetVersionFileContentResult Cancelled()
        {
            return new GetVersionFileContentResult(null, GetVersionFileContentStatus.Cancelled);
        }

        public static GetVersionFileContentResult WithMissingContent()
        {
            return new GetVersionFileContentResult(null, GetVersionFileContentStatus.MissingFileContent);
        }

        public static GetVersionFileContentResult Successful(byte[] contentBytes)
        {
            return new GetVersionFileContentResult(contentBytes, GetVersionFileContentStatus.Successful);
        }

        public bool IsSuccessful => Status == GetVersionFileContentStatus.Successful;

        /// <summary>
        /// Cancellation is kept apart from failure, so MissingFileContent and
        /// FailedWithUnexpectedError both count as failed while Cancelled counts as neither failed
        /// nor successful.
        /// </summary>
        public bool HasFailed => !IsCancelled && !IsSuccessful;

        public bool IsCancelled => Status == GetVersionFileContentStatus.Cancelled;

        public byte[] ContentBytes { get; private set; }

        public GetVersionFileContentStatus Status { get; private set; }

        private GetVersionFileContentResult(byte[] contentBytes, GetVersionFileContentStatus status)
        {
            ContentBytes = contentBytes;
            Status = status;
        }
    }
}
