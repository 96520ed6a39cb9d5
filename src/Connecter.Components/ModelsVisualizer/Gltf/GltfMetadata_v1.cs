/*
 * Holds only the asset block, which carries the producing tool and version string.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfMetadata_v1
    {
        public GltfAssetMetadata Asset { get; set; }
    }
}
