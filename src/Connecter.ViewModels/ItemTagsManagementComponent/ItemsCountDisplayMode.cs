namespace Connecter.ViewModels.ItemTagsManagementComponent
{
  /// <summary>
  /// Whether item counts are shown in the tags tree.
  /// </summary>
  internal enum ItemsCountDisplayMode
  {
    Show,
    DontShow,
    /// <summary>
    /// One item is shown: each tag shows a check box for whether the item has it.
    /// </summary>
    Checkbox,
    /// <summary>
    /// Several items are shown: each tag shows how many of them have it.
    /// </summary>
    Number,
    /// <summary>
    /// Per-tag item counts are computed through the tree.
    /// </summary>
    Tree,
  }
}
