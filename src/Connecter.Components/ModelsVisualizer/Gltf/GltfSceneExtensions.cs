/*
 * Queries over a glTF scene's node tree. EnumerateNodes and EnumerateMeshes walk breadth-first
 * from the root nodes with a queue and yield lazily. The three predicates build on EnumerateMeshes
 * and test each mesh chunk for texture coordinates or for a BLEND alpha mode.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Gltf
{
    internal static class GltfSceneExtensions
    {
        /// <summary>
        /// A scene with no meshes, or meshes with no chunks, returns true here, because All is true
        /// on an empty sequence.
        /// </summary>
        public static bool AreAllMeshesWithoutTexCoords(this GltfScene scene)
        {
            return scene.EnumerateMeshes().All((m) => m.Chunks.All((c) => !c.HasTexCoords));
        }

        public static bool HasMeshesWithoutTexCoords(this GltfScene scene)
        {
            // Returns true as soon as any single chunk lacks texture coordinates. An empty scene
            // returns false.
            return scene.EnumerateMeshes().Any((m) => m.Chunks.Any((c) => !c.HasTexCoords));
        }

        public static bool HasMeshesWithBlendAlphaMode(this GltfScene scene)
        {
            // A chunk whose material has no alpha mode settings does not count as blended.
            return scene.EnumerateMeshes().Any((m) => m.Chunks.Any((c) => c.Material.AlphaModeSettings() != null && c.Material.AlphaModeSettings().AlphaMode == GltfMaterialAlphaMode.BLEND));
        }


        public static IEnumerable<GltfNode> EnumerateNodes(this GltfScene scene)
        {
            var queue = new Queue<GltfNode>();
            queue.EnqueueRange(scene.RootNodes);

            while (queue.IsNotEmpty())
            {
                GltfNode node = queue.Dequeue();
                // Each node is yielded before its children are queued. The order is all root nodes
                // first, then their children, level by level.
                yield return node;

                foreach (var childNode in node.Children)
                {
                    queue.Enqueue(childNode);
                }
            }
        }

        public static IEnumerable<GltfMesh> EnumerateMeshes(this GltfScene scene)
        {
            var queue = new Queue<GltfNode>();
            queue.EnqueueRange(scene.RootNodes);

            while (queue.IsNotEmpty())
            {
                GltfNode node = queue.Dequeue();
                // Nodes without a mesh yield nothing, but their children are still walked.
                if (node.HasMesh)
                {
                    yield return node.Mesh;
                }

                foreach (var childNode in node.Children)
                {
                    queue.Enqueue(childNode);
                }
            }
        }
    }
}
