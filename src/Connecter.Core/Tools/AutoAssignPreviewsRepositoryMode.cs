/*
 * Scope of automatic preview assignment: all folders, or only the selected one.
 */
namespace Connecter.Tools
{
  public enum AutoAssignPreviewsRepositoryMode { AllFolders, SelectedFolder }
}
