/*
 * Defines a lighter request that takes only an asset path and returns just the name and index of
 * each material, with no previews.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    public class GetMaterialsMetadataPayload
    {
        public string AssetFullPath { get; set; }


        public GetMaterialsMetadataPayload() { }

        public GetMaterialsMetadataPayload(string assetFullPath)
        {
            AssetFullPath = assetFullPath;
        }
    }
    public class GetMaterialsMetadataResponse
    {
        public MaterialMetadata[] Materials { get; set; }
    }

    public class MaterialMetadata
    {
        public string Name { get; set; }
        /// <summary>
        /// Index tells apart materials that share the same Name.
        /// </summary>
        public int Index { get; set; }
    }
}
