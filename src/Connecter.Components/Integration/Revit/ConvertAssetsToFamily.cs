/*
 * Carries a list of asset file paths and one family file path; the parameterless constructor
 * leaves both null, the other assigns them as given.
 */
namespace Connecter.Components.Integration.Revit
{
    public class ConvertAssetsToFamily
    {
        public string[] AssetFullPaths { get; set; }

        public string FamilyAssetFullPath { get; set; }

        public ConvertAssetsToFamily()
        {
        }

        public ConvertAssetsToFamily(string[] assetFullPaths, string familyAssetFullPath)
        {
            AssetFullPaths = assetFullPaths;
            FamilyAssetFullPath = familyAssetFullPath;
        }
    }
}
