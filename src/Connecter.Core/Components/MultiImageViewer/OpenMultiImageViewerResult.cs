/*
 * Carries the outcome of opening the multi-image viewer as a status plus an error code, created
 * only through the Successful and Failed factories. Successful pairs Success with the None error
 * code, while Failed stores whatever status and code the caller supplies.
 */
namespace Connecter.Components.MultiImageViewer
{
    public class OpenMultiImageViewerResult
    {
        public static OpenMultiImageViewerResult Successful()
        {
            return new OpenMultiImageViewerResult(OpenMultiImageViewerStatus.Success, OpenMultiImageViewerErrorCodes.None);
        }

        public static OpenMultiImageViewerResult Failed(OpenMultiImageViewerStatus status, OpenMultiImageViewerErrorCodes errorCode)
        {
            return new OpenMultiImageViewerResult(status, errorCode);
        }

        public OpenMultiImageViewerStatus Status { get;private set; } 

        public OpenMultiImageViewerErrorCodes ErrorCode { get; private set; }

        /// <summary>
        /// Only Status decides success; ErrorCode is not consulted.
        /// </summary>
        public bool IsSuccessful { get {return Status == OpenMultiImageViewerStatus.Success;}  }

        private OpenMultiImageViewerResult(OpenMultiImageViewerStatus status, OpenMultiImageViewerErrorCodes errorCode)
        {
            Status = status;
            ErrorCode = errorCode;
        }
    }
}
