/*
 * Menu actions for external files and copy options; None is the zero, default value of each enum.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
  public enum ExternalFilesMenu
  {
    None,
    Rename,
    Remove,
    Copy,
    Search,
    EditPath
  }

  public enum CopyExternalFilesOptions
  {
    None,
    UpdatePaths,
    StripPaths
  }
}
