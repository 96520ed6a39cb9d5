/*
 * Defines the request and reply for material previews. The payload names an asset and a directory
 * for preview files, and the response returns the rendered Preview images.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    using Connecter.Integration;

    public class GenerateMaterialPreviewMessagePayload
    {
        public string AssetFullPath { get; set; }
        public string PreviewsDirectoryFullPath { get; set; }


        /// <summary>
        /// Leaves both paths null until they are assigned.
        /// </summary>
        public GenerateMaterialPreviewMessagePayload() { }

        public GenerateMaterialPreviewMessagePayload(string assetFullPath, string previewsDirectoryFullPath)
        {
            AssetFullPath = assetFullPath;
            PreviewsDirectoryFullPath = previewsDirectoryFullPath;
        }
    }

    /// <summary>
    /// Carries only the Preview array, with no asset path or material index alongside it.
    /// </summary>
    public class GenerateMaterialPreviewResponse
    {
        /// <summary>
        /// Gets or sets a rendered image from that perspective and resolution.
        /// </summary>
        public Preview[] Previews { get; set; }
    }
}
