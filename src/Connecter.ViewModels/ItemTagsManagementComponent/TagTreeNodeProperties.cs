/*
 * Holds four property name strings for tag tree nodes, used in change notifications.
 */
namespace Connecter.ViewModels.ItemTagsManagementComponent
{
  internal static class TagTreeNodeProperties
  {
    public const string Name = "Name";
    public const string IsSelected = "IsSelected";
    public const string TaggedState = "TaggedState";
    public const string IsInEditMode = "IsInEditMode";
  }
}
