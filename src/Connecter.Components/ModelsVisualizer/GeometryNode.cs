/*
 * Mirrors the Assimp node tree as static geometry. Each node keeps its scene, source node, parent,
 * children and attached meshes, and copies the node's transform as its local-to-parent matrix. The
 * world matrix is recomputed on every read by walking up the parent chain. The extension methods
 * walk a subtree depth-first and flatten it into its meshes.
 */
using System.Collections.Generic;
using Assimp;
using Assimp.Unmanaged;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
	internal class GeometryNode
	{
		private readonly List<ActorMesh> mMeshes;
		private readonly List<GeometryNode> mChildren;

		public GeometryNode Parent { get; private set; }
		public Scene Scene { get; private set; }
		public Node SceneNode { get; private set; }
		/// <summary>
		/// Public field, so it can be changed after construction, and later reads of
		/// LocalToWorldMatrix use the new value.
		/// </summary>
		public Matrix4 LocalToParentMatrix;
		public IReadOnlyList<ActorMesh> Meshes => mMeshes;
		public IReadOnlyList<GeometryNode> Children => mChildren;
		/// <summary>
		/// Recursive: each read multiplies up to the root. The local matrix goes on the left of the
		/// parent's world matrix, so the local transform is applied first.
		/// </summary>
		public Matrix4 LocalToWorldMatrix => Parent == null ? LocalToParentMatrix : LocalToParentMatrix * Parent.LocalToWorldMatrix;

		public GeometryNode(Scene scene, Node node, GeometryNode parent)
		{
			Scene = scene;
			SceneNode = node;
			Parent = parent;
			mChildren = new List<GeometryNode>();
			mMeshes = new List<ActorMesh>();
			LocalToParentMatrix = node.Transform.ToOpenTKMatrix();
		}

		public void AddMesh(ActorMesh mesh)
		{
			mMeshes.Add(mesh);
		}

		public void AddChild(GeometryNode child)
		{
			mChildren.Add(child);
		}
	}

	internal static class GeometryNodeExtensions
	{
		/// <summary>
		/// Pre-order walk with an explicit stack rather than recursion. Children are pushed in list
		/// order, so siblings come out last child first.
		/// </summary>
		public static IEnumerable<GeometryNode> DescendantsAndSelf(this GeometryNode node)
		{
			Stack<GeometryNode> stack = new Stack<GeometryNode>();
			stack.Push(node);

			while (stack.IsNotEmpty())
			{
				GeometryNode current = stack.Pop();
				yield return current;

				foreach (GeometryNode child in current.Children)
				{
					stack.Push(child);
				}
			}
		}

		/// <summary>
		/// Lazy; meshes are yielded node by node in DescendantsAndSelf order.
		/// </summary>
		public static IEnumerable<ActorMesh> EnumerateMeshes(this GeometryNode node)
		{
			foreach (GeometryNode currentNode in node.DescendantsAndSelf())
			{
				foreach (ActorMesh mesh in currentNode.Meshes)
				{
					yield return mesh;
				}
			}
		}
	}
}
