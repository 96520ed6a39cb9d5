/*
 * A mesh made of its primitives plus optional default morph target weights.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfMeshMetadata : GltfMetadataBase
    {
        public GltfPrimitiveMetadata[] Primitives { get; set; }
        public float[] Weights { get; set; }
    }
}
