/*
 * Queries a scene's geometry hierarchy breadth-first from RootGeometryNode. EnumerateNodes yields
 * nodes level by level, and EnumerateMeshes yields each node's meshes in the same order. The two
 * texture-coordinate checks run LINQ over that mesh sequence.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal static class MVSceneExtensions
    {
        /// <summary>
        /// Checks whether all the meshes in the scene don't have texture coords.
        /// </summary>
        public static bool AreAllMeshesWithoutTexCoords(this MVScene scene)
        {
            // All is true for an empty sequence, so a scene with no meshes counts as having no
            // texture coords.
            return scene.EnumerateMeshes().All(m => m.HasTexCoords == false);
        }

        public static bool HasMeshesWithoutTexCoords(this MVScene scene)
        {
            // Stops at the first mesh that lacks texture coords, and returns false when the scene
            // has no meshes.
            return scene.EnumerateMeshes().Any(m => m.HasTexCoords == false);
        }

        public static IEnumerable<GeometryNode> EnumerateNodes(this MVScene scene)
        {
            var queue = new Queue<GeometryNode>();
            // The traversal reads the root's Children right away, so RootGeometryNode must be set
            // before enumerating.
            queue.Enqueue(scene.RootGeometryNode);
            while (queue.IsNotEmpty()) {
                var item = queue.Dequeue();
                yield return item;
                foreach (var child in item.Children) {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Returns all meshes in the scene's nodes hierarchy.
        /// </summary>
        public static IEnumerable<ActorMesh> EnumerateMeshes(this MVScene scene)
        {
            var queue = new Queue<GeometryNode>();
            queue.Enqueue(scene.RootGeometryNode);
            while (queue.IsNotEmpty()) {
                var item = queue.Dequeue();
                foreach (var mesh in item.Meshes) {
                    yield return mesh;
                }
                foreach (var child in item.Children) {
                    queue.Enqueue(child);
                }
            }
        }
    }
}
