/*
 * Where to look for preview images relative to an item's directory.
 */
namespace Connecter.Tools
{ 
  public enum ItemPreviewMatchDirectoryMode
  {
    SameDirectory, Subdirectories, SameLevelDirectories, ParentDirectory
  }
}
