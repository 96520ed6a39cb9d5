
/*
 * Result objects for two content operations, downloading file bytes and reading a content size,
 * each pairing a status with its payload. Private constructors mean callers get instances only
 * through the Successful factory or the shared failure instances, and HasFailed is simply the
 * negation of IsSuccessful.
 */
namespace Connecter
{
    public class DownloadFileContentResult
    {
        public DownloadFileContentStatus Status { get; private set; }

        public byte[] FileContent { get; private set; }

        public bool HasFailed { get { return !IsSuccessful; } }

        public bool IsSuccessful { get { return Status == DownloadFileContentStatus.Successful; } }

        public static DownloadFileContentResult Successful(byte[] fileContent)
        {
            return new DownloadFileContentResult
            {
                FileContent = fileContent,
                Status = DownloadFileContentStatus.Successful
            };
        }
        /// <summary>
        /// One shared instance serves every not-found result, and its FileContent stays null, so
        /// read FileContent only after IsSuccessful is true.
        /// </summary>
        public static readonly DownloadFileContentResult ContentNotFound = new DownloadFileContentResult
        {
            Status = DownloadFileContentStatus.ContentNotFound
        };

        private DownloadFileContentResult() { }
    }
    public class GetContentSizeResult
    {
        public GetContentSizeStatus Status { get; private set; }

        public bool IsSuccessful { get { return Status == GetContentSizeStatus.Successful; } }

        public bool HasFailed { get { return !IsSuccessful; } }

        public long FileSize { get; private set; }

        private GetContentSizeResult(GetContentSizeStatus status, long fileSize)
        {
            Status = status;
            FileSize = fileSize;
        }

        public static GetContentSizeResult Successful(long fileSize)
        {
            return new GetContentSizeResult(GetContentSizeStatus.Successful, fileSize);
        }

        /// <summary>
        /// A FileSize of -1 marks the absence of a size, but Successful accepts any long, so check
        /// Status rather than the sign of FileSize.
        /// </summary>
        public static readonly GetContentSizeResult FileNotFound = new GetContentSizeResult(GetContentSizeStatus.FileNotFound, -1);
    }
}
