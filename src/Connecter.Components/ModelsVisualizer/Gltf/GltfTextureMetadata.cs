/*
 * A texture pairs an optional sampler index with an optional source image index.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfTextureMetadata : GltfMetadataBase
    {
        public string Name { get; set; }
        public int? Sampler { get; set; }
        public int? Source { get; set; }
    }
}
