/*
 * Progress counters for item cataloguing; these report added categories where the image variant
 * reports added tags.
 */
namespace Connecter.Model.ItemsCatalogger
{
  public interface IItemsCataloggerProgressInfo
  {
    #region Properties

    int ProcessedDirectoriesCount
    { get; }

    int ProcessedFilesCount
    { get; }

    int AddedFilesCount
    { get; }

    int AddedCategoriesCount
    { get; }

    int TagsWithAddedFilesCount
    { get; }

    #endregion
  }
}
