/*
 * Three pattern kinds: Folders, Models and Images.
 */
namespace Connecter.ViewModels
{
  internal enum PatternType
  {
    Folders,
    Models,
    Images
  }
}
