/*
 * Counters passed to IProgress during cataloguing: directories and files processed, files and tags
 * added, and tags that received files.
 */
namespace Connecter.Model.ImageItemsCatalogger
{
  public interface IImageItemsCataloggerProgressInfo
  {
    #region Properties

    int ProcessedDirectoriesCount
    { get; }

    int ProcessedFilesCount
    { get; }

    int AddedFilesCount
    { get; }

    int AddedTagsCount
    { get; }

    int TagsWithAddedFilesCount
    { get; }

    #endregion
  }
}
