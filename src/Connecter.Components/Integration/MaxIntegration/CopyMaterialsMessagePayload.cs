/*
 * Carries the arguments of a copy-materials request: the source asset path, the materials picked
 * through SourceMaterials' pipe-separated indices and names, and the destination asset path.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    public class CopyMaterialsMessagePayload
    {
        public string SourceAssetFullPath { get; set; }
        public SourceMaterials SourceMaterials { get; set; }
        public string DestinationAssetFullPath { get; set; }


        /// <summary>
        /// Leaves all three properties null until they are assigned.
        /// </summary>
        public CopyMaterialsMessagePayload() { }

        public CopyMaterialsMessagePayload(string sourceAssetFullPath, SourceMaterials sourceMaterials, string destinationAssetFullPath)
        {
            SourceAssetFullPath = sourceAssetFullPath;
            SourceMaterials = sourceMaterials;
            DestinationAssetFullPath = destinationAssetFullPath;
        }
    }
}
