/*
 * Holds the property name string "Target" as a constant.
 */
namespace Connecter.ViewModels
{
  internal static class CommonContextMenuWithTargetViewModelProperties
  {
    public const string Target = "Target";
  }
}
