/*
 * Holds a list of asset file paths, null until assigned through the constructor or setter.
 */
namespace Connecter.Components.Integration.Revit
{
    public class ImportAssets
    {
        public string[] AssetFullPaths { get; set; }

        public ImportAssets()
        {
        }

        public ImportAssets(string[] assetFullPaths)
        {
            AssetFullPaths = assetFullPaths;
        }
    }
}
