/*
 * A scene graph node: an optional index into Meshes and child node indices. Its transform is given
 * either as a flat Matrix array or as separate Translation, Rotation and Scale arrays.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfNodeMetadata : GltfMetadataBase
    {
        public int? Mesh { get; set; }
        public int[] Children { get; set; }
        public float[] Matrix { get; set; }
        public float[] Translation { get; set; }
        public float[] Scale { get; set; }
        public float[] Rotation { get; set; }        
    }
}
