using Connecter.IO;

namespace Connecter.Model.Items
{
    /// <summary>
    /// Outcome of downloading the file content of a version, with the path it was stored to.
    /// </summary>
    public sealed class DownloadVersionFileContentResult : IVersionControlActionResult
    {
        public DownloadVersionFileContentStatus Status { get; private set; }

        public FilePath FilePath { get; private set; }

        public bool IsSuccessful => Status == DownloadVersionFileContentStatus.Successful;

        public bool IsCancelled => Status == DownloadVersionFileContentStatus.Cancelled;

        public bool HasFailed => !IsSuccessful && !IsCancelled;

        public DownloadVersionFileContentResult(DownloadVersionFileContentStatus status, FilePath filePath)
        {
            Status = status;
            FilePath = filePath;
        }

        public static DownloadVersionFileContentResult Successful(FilePath filePath) => new DownloadVersionFileContentResult(DownloadVersionFileContentStatus.Successful, filePath);

        public static DownloadVersionFileContentResult Cancelled(FilePath filePath = null) => new DownloadVersionFileContentResult(DownloadVersionFileContentStatus.Cancelled, filePath);

        public static DownloadVersionFileContentResult Failed(FilePath filePath = null) => new DownloadVersionFileContentResult(DownloadVersionFileContentStatus.FailedWithUnexpectedError, filePath);

        public static DownloadVersionFileContentResult WithMissingContent(FilePath filePath) => new DownloadVersionFileContentResult(DownloadVersionFileContentStatus.MissingFileContent, filePath);

        /// <summary>
        /// The version's file content is not stored anywhere it could be downloaded from.
        /// </summary>
        public static DownloadVersionFileContentResult VersionFileNotAvailable() => new DownloadVersionFileContentResult(DownloadVersionFileContentStatus.MissingFileContent, null);

        public static DownloadVersionFileContentResult VersionDownloadsDirectoryNotSet() => new DownloadVersionFileContentResult(DownloadVersionFileContentStatus.VersionDownloadsDirectoryNotSet, null);
    }
}
