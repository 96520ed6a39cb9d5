namespace Connecter.ViewModels.ItemTagsManagementComponent
{
  /// <summary>
  /// Whether item counts are shown in the tags tree.
  /// </summary>
  internal enum ItemsCountDisplayMode
  {
    Show,
    DontShow,
  }
}
