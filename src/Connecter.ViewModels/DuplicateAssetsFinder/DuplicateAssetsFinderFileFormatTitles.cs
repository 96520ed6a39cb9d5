/*
 * Holds three display strings: a models section title, a models name and a name for other assets.
 */
namespace Connecter.ViewModels.DuplicateAssetsFinder
{
  internal static class DuplicateAssetsFinderFileFormatTitles
  {
    public const string ModelsTitle = "3D ASSET FORMATS";
    public const string ModelsName = "3d Assets";
    public const string OtherName = "Other Assets";
  }
}
