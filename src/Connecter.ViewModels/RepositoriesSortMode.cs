namespace Connecter.ViewModels
{
  /// <summary>
  /// Specifies in which mode a collection of repositories is displayed.
  /// </summary>
  public enum RepositoriesSortMode
  {
    /// <summary>
    /// Displays the collection unsorted.
    /// </summary>
    None = 0,

    /// <summary>
    /// Sorts the collection by display name in increasing order.
    /// </summary>
    ByNameAscending = 1,

    /// <summary>
    /// Sorts the collection by display name in decreasing order.
    /// </summary>
    ByNameDescending = 2,

    /// <summary>
    /// Sorts the collection by the creation date in increasing order.
    /// </summary>
    ByDateCreatedAscending = 3,

    /// <summary>
    /// Sorts the collection by the creation date in decreasing order.
    /// </summary>
    ByDateCreatedDescending = 4,

    /// <summary>
    /// Sorts the collection by the modification date in increasing order.
    /// </summary>
    ByDateModifiedAscending = 5,

    /// <summary>
    /// Sorts the collection by the modification date in decreasing order.
    /// </summary>
    ByDateModifiedDecending = 6,
  }
}
