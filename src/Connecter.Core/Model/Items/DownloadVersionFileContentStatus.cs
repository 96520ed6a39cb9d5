/*
 * Outcome of downloading version content, where an unset downloads directory and a missing one are
 * reported apart from other failures; Successful is 0.
 */
namespace Connecter.Model.Items
{
  public enum DownloadVersionFileContentStatus
  {
    Successful = 0,
    Cancelled,
    MissingFileContent,
    VersionDownloadsDirectoryNotSet,
    VersionDownloadsDirectoryMissing,
    FailedWithUnexpectedError
  }
}
