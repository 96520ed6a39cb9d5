/*
 * Scope of image cataloguing: every folder, or only the selected one.
 */
namespace Connecter.Model.ImageItemsCatalogger
{
  public enum ImageItemsCataloggerRepositoryMode { AllFolders, SelectedFolder }
}
