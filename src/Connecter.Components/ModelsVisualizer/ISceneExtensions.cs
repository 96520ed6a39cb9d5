/*
 * Adds breadth-first traversal to scenes and builds the bulk operations on it. Rendering, material
 * assignment and renderer selection all visit every node in the same order.
 */
using System.Collections.Generic;
using System.Linq;
using Sybelio.Graphics;

namespace Connecter.Components.ModelsVisualizer
{
	internal static class ISceneExtensions
	{
		public static bool HasName(this IScene scene, string name)
		{
			return StringMatcher.ExactMatch(scene.Name, name);
		}

		/// <summary>
		/// Lazily walks the graph level by level: roots A and B with A's child C yield A, B, C. A
		/// node's children are read only when it is dequeued, so the walk follows the tree as it
		/// stands during iteration.
		/// </summary>
		public static IEnumerable<ISceneNode> EnumerateNodes(this IScene scene)
		{
			var queue = new Queue<ISceneNode>();
			queue.EnqueueRange(scene.RootNodes);
			while (queue.IsNotEmpty())
			{
				var node = queue.Dequeue();
				yield return node;

				foreach (var child in node.Children)
				{
					queue.Enqueue(child);
				}
			}
		}

		public static void Render(this IScene scene, SceneContext sceneContext, int timeValue, SceneRenderOptions sceneRenderOptions = SceneRenderOptions.None)
		{
			// Nodes without an active renderer are skipped and not treated as errors.
			foreach (var node in scene.EnumerateNodes())
			{
				if (node.ActiveRenderer != null)
				{
					node.ActiveRenderer.Render(sceneContext, timeValue, sceneRenderOptions);
				}
			}
		}

		public static void AssignMaterialToAllNodes(this IScene scene, IMaterial material)
		{
			foreach (var node in scene.EnumerateNodes())
			{
				node.AssignSingleMaterial(material);
			}
		}

		public static void ActivateRendererForAllNodes(this IScene scene, ISceneNodeRenderer renderer)
		{
			foreach (var node in scene.EnumerateNodes())
			{
				node.ActiveRenderer = renderer;
			}
		}

		public static void ActivateRendererWithIDForAllNodes(this IScene scene, string rendererID)
		{
			foreach (var node in scene.EnumerateNodes())
			{
				node.ActivateRendererWithID(rendererID);
			}
		}

		public static void AddNodeRendererToAllNodes(this IScene scene, ISceneNodeRenderer renderer)
		{
			foreach (var node in scene.EnumerateNodes())
			{
				node.AddRenderer(renderer);
			}
		}

		public static void ActivateRendererWithID(this ISceneNode sceneNode, string rendererID)
		{
			// Compares IDs ordinally and case-sensitively and takes the first match. With no
			// match, the current active renderer stays as it was.
			var renderer = sceneNode.Renderers.FirstOrDefault(r => string.Equals(r.ID, rendererID));
			if (renderer != null)
			{
				sceneNode.ActiveRenderer = renderer;
			}
		}
	}
}
