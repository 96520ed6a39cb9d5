using System;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects.WebProducts
{
	/// <summary>
	/// Extension methods for querying trees based on nodes
	/// </summary>
	public static class IWebCategoryEnumerableTreeExtensions
	{
		/// <summary>
		/// Moves down the tree
		/// </summary>
		private static IEnumerable<IWebCategory> DrillDown(this IEnumerable<IWebCategory> nodes, Func<IWebCategory, IEnumerable<IWebCategory>> function)
		{
			// Each node's results are produced in turn, in input order, and are not deduplicated,
			// so overlapping subtrees or ancestor chains yield the same node more than once.
			foreach (var node in nodes)
			{
				// Lazy: nothing runs until the caller enumerates, and the function is called once
				// per node as enumeration reaches it.
				foreach (var child in function(node))
					yield return child;
			}
		}

		/// <summary>
		/// Moves down the tree along nodes of type T
		/// </summary>
		public static IEnumerable<IWebCategory> DrillDown<T>(this IEnumerable<IWebCategory> nodes, Func<IWebCategory, IEnumerable<IWebCategory>> function) where T : IWebCategory
		{
			foreach (var node in nodes)
			{
				foreach (var child in function(node))
				{
					// Children that are not T are dropped, but the walk still goes past them; the
					// function already returned the whole set for this node.
					if (child is T)
						yield return (T)child;
				}
			}
		}

		/// <summary>
		/// Gets a node's descendants
		/// </summary>
		public static IEnumerable<IWebCategory> Descendants(this IEnumerable<IWebCategory> nodes)
		{
			// Calls the single-node Descendants overload for each input node; the results of all
			// nodes are concatenated.
			return nodes.DrillDown(i => i.Descendants());
		}

		/// <summary>
		/// Gets a node's descendants and itself
		/// </summary>
		public static IEnumerable<IWebCategory> DescendantsAndSelf(this IEnumerable<IWebCategory> nodes)
		{
			return nodes.DrillDown(i => i.DescendantsAndSelf());
		}

		/// <summary>
		/// Gets a node's descendants breadth-first
		/// </summary>
		public static IEnumerable<IWebCategory> DescendantsAndSelfBreadthFirst(this IEnumerable<IWebCategory> nodes)
		{
            // Seeded with all input nodes, so every root is yielded before any child. Example:
            // roots A, B with child A1 give A, B, A1.
            var queue = new Queue<IWebCategory>(nodes);

			while (queue.Count > 0)
			{
				var item = queue.Dequeue();
				// Yielding before enqueuing children lets a caller stop early without the next
				// level being read.
				yield return item;

				// No visited set is kept, so a node reachable twice is yielded twice, and a cycle
				// among Elements never ends.
				foreach (var child in item.Elements())
					queue.Enqueue(child);
			}
		}

		/// <summary>
		/// Gets a node's ascendants
		/// </summary>
		public static IEnumerable<IWebCategory> Ancestors(this IEnumerable<IWebCategory> nodes)
		{
			// Each node's ancestor chain is emitted separately, so siblings repeat their shared
			// ancestors.
			return nodes.DrillDown(i => i.Ancestors());
		}

		/// <summary>
		/// Gets a node's ascendants and itself
		/// </summary>
		public static IEnumerable<IWebCategory> AncestorsAndSelf(this IEnumerable<IWebCategory> nodes)
		{
			return nodes.DrillDown(i => i.AncestorsAndSelf());
		}

		/// <summary>
		/// Gets a node's children
		/// </summary>
		public static IEnumerable<IWebCategory> Elements(this IEnumerable<IWebCategory> nodes)
		{
			return nodes.DrillDown(i => i.Elements());
		}

		/// <summary>
		/// Gets a node's children and itself
		/// </summary>
		public static IEnumerable<IWebCategory> ElementsAndSelf(this IEnumerable<IWebCategory> nodes)
		{
			return nodes.DrillDown(i => i.ElementsAndSelf());
		}

		/// <summary>
		/// Gets a node's descendants
		/// </summary>
		public static IEnumerable<IWebCategory> Descendants<T>(this IEnumerable<IWebCategory> nodes) where T : IWebCategory
		{
			// Returns IEnumerable of IWebCategory, so callers still cast to T although every item
			// is a T.
			return nodes.DrillDown<T>(i => i.Descendants());
		}

		/// <summary>
		/// Gets a node's descendants and itself
		/// </summary>
		public static IEnumerable<IWebCategory> DescendantsAndSelf<T>(this IEnumerable<IWebCategory> nodes) where T : IWebCategory
		{
			return nodes.DrillDown<T>(i => i.DescendantsAndSelf());
		}

		/// <summary>
		/// Gets a node's ascendants
		/// </summary>
		public static IEnumerable<IWebCategory> Ancestors<T>(this IEnumerable<IWebCategory> nodes) where T : IWebCategory
		{
			return nodes.DrillDown<T>(i => i.Ancestors());
		}

		/// <summary>
		/// Gets a node's ascendants and itself
		/// </summary>
		public static IEnumerable<IWebCategory> AncestorsAndSelf<T>(this IEnumerable<IWebCategory> nodes) where T : IWebCategory
		{
			return nodes.DrillDown<T>(i => i.AncestorsAndSelf());
		}

		/// <summary>
		/// Gets a node's children
		/// </summary>
		public static IEnumerable<IWebCategory> Elements<T>(this IEnumerable<IWebCategory> nodes) where T : IWebCategory
		{
			return nodes.DrillDown<T>(i => i.Elements());
		}

		/// <summary>
		/// Gets a node's children and itself
		/// </summary>
		public static IEnumerable<IWebCategory> ElementsAndSelf<T>(this IEnumerable<IWebCategory> nodes) where T : IWebCategory
		{
			return nodes.DrillDown<T>(i => i.ElementsAndSelf());
		}
	}
}
