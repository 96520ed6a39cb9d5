/*
 * Defines a request for an asset's material data, with a directory for previews. The response
 * lists each Material with its name, index, preview images and a description of the renderer that
 * produced them.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    using Connecter.Integration;

    public class GetMaterialsDataMessagePayload
    {
        public string AssetFullPath { get; set; }
        public string PreviewsDirectoryFullPath { get; set; }


        public GetMaterialsDataMessagePayload() { }

        public GetMaterialsDataMessagePayload(string assetFullPath, string previewsDirectoryFullPath)
        {
            AssetFullPath = assetFullPath;
            PreviewsDirectoryFullPath = previewsDirectoryFullPath;
        }
    }
    public class GetMaterialsDataResponse
    {
        public Material[] Materials { get; set; }
    }

    public class Material
    {
        public string Name { get; set; }

        /// <summary>
        /// Index tells apart materials that share the same Name.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// The materials count is repeated on each Material rather than stored once on the
        /// response.
        /// </summary>
        public int MaterialsCount { get; set; }

        /// <summary>
        /// Gets or sets a description of the renderer used for the renderings.
        /// </summary>
        public string RendererUsedForPreviews { get; set; }

        public Preview[] Previews { get; set; }
    }
}
