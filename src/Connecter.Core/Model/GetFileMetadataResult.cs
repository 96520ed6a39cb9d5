using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model
{
  /// <summary>
  /// Result of an attempt to get file's metadata.
  /// </summary>
  public class GetFileMetadataResult
  {
    /// <summary>
    /// Reading the file failed because the content is not available.
    /// </summary>
    public static readonly GetFileMetadataResult ContentNotAvailable
      = new GetFileMetadataResult(ReadFileContentStatus.ContentNotAvailableOnDisk, Enumerable.Empty<FileMetadata>());

    /// <summary>
    /// Returns successful result.
    /// </summary>
    /// <param name="fileMetadataList">List of file metadata.</param>
    /// <returns></returns>
    public static GetFileMetadataResult Successful(IEnumerable<FileMetadata> fileMetadataList)
    {
      // Successful results carry the given list; failure results use ContentNotAvailable with an
      // empty list.
      return new GetFileMetadataResult(ReadFileContentStatus.Successful, fileMetadataList);
    }

    /// <summary>
    /// Any status other than Successful counts as failed, so HasFailed covers every future status
    /// value too.
    /// </summary>
    public bool IsSuccessful
    {
      get
      {
        return Status == ReadFileContentStatus.Successful;
      }
    }

    public bool HasFailed
    {
      get
      {
        return !IsSuccessful;
      }
    }

    public ReadFileContentStatus Status { get; private set; }

    /// <summary>
    /// Consumers should check IsSuccessful first, since failure results carry an empty list.
    /// </summary>
    public IEnumerable<FileMetadata> FileMetadataList { get; private set; }

    public GetFileMetadataResult(ReadFileContentStatus status, IEnumerable<FileMetadata> fileMetadataList)
    {
      Status = status;
      FileMetadataList = fileMetadataList;
    }
  }
}
