/*
 * Names of the assets and previews directories and of the package metadata JSON file in a UAsset
 * package.
 */
namespace Connecter.Components.Integration.UnrealEngine
{
  internal static class UAssetPackageElements
  {
    public const string AssetsDirectoryName = "Assets";
    public const string PreviewsDirectoryName = "Previews";

    public const string PackageMetdataFileName = "package_metadata.json";
  }
}
