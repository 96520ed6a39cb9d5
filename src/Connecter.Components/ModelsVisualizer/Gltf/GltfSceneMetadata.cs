/*
 * A scene as the list of its root node indices into GltfMetadata.Nodes.
 */
namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal class GltfSceneMetadata : GltfMetadataBase
    {
        public int[] Nodes { get; set; }
    }
}
