/*
 * A skin: its joint node indices, an optional skeleton root node, and an optional accessor index
 * holding the inverse bind matrices.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfSkinMetadata : GltfMetadataBase
    {
        public string Name { get; set; }
        public int? InverseBindMatrices { get; set; }
        public int? Skeleton { get; set; }
        public int[] Joints { get; set; }

    }
}
