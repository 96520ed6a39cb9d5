/*
 * Request data naming one asset by full path; the parameterless constructor leaves AssetFullPath
 * null.
 */
namespace Connecter.Components.Integration.Revit
{
    class GetFamilyData
    {
        public GetFamilyData()
        {
        }

        public GetFamilyData(string assetFullPath)
        {
            this.AssetFullPath = assetFullPath;
        }

        public string AssetFullPath { get; set; }
    }
}
