/*
 * Walks a GeometryNode tree depth-first using an explicit stack instead of recursion;
 * EnumerateMeshes builds on that walk to yield every mesh in the hierarchy.
 */
using System.Collections.Generic;

namespace Connecter.Components.ModelsVisualizer.Assimp
{
    internal static class GeometryNodeExtensions
    {
        public static IEnumerable<GeometryNode> DescendantsAndSelf(this GeometryNode node)
        {
            var stack = new Stack<GeometryNode>();
            stack.Push(node);
            while (stack.IsNotEmpty()) {
                var first = stack.Pop();
                yield return first;
                foreach (var child in first.Children) {
                    // Children are pushed in list order, so they pop in reverse: for children A,
                    // B, C, the subtree of C is yielded first.
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Returns all meshes in the node's hierarchy.
        /// </summary>
        public static IEnumerable<ActorMesh> EnumerateMeshes(this GeometryNode node)
        {
            foreach (var item in node.DescendantsAndSelf()) {
                foreach (var mesh in item.Meshes) {
                    yield return mesh;
                }
            }
        }
    }
}
