/*
 * Breadth-first walks over a tag tree. Each overload yields its start node or nodes, then their
 * children level by level, keeping only children of the overload's node type. A child of another
 * type is skipped together with its whole subtree. The walk is lazy, so the tree is read only
 * while the caller enumerates.
 */
using System.Collections.Generic;
using System.Linq;

namespace Connecter.ViewModels.ItemTagsManagementComponent
{
	internal static class TagNodeViewModelExtensions
	{
		public static IEnumerable<TagTreeNodeViewModelBase> DescendantsAndSelf(this TagTreeNodeViewModelBase node)
		{
			var queue = new Queue<TagTreeNodeViewModelBase>();
			queue.Enqueue(node);

			while (queue.Count > 0)
			{
				// The parameter is reused as the current node, so the children below come from the
				// dequeued node and not from the original argument.
				yield return node = queue.Dequeue();

				foreach (var child in node.Children.OfType<TagTreeNodeViewModelBase>())
				{
					queue.Enqueue(child);
				}
			}
		}

		public static IEnumerable<TagTreeNodeViewModelBase> DescendantsAndSelf(this IEnumerable<TagTreeNodeViewModelBase> nodes)
		{
			var queue = new Queue<TagTreeNodeViewModelBase>();

			// All roots are queued before any is yielded, so every root comes out before any
			// child. For roots A and B, where A has child a1, the order is A, B, a1.
			foreach (var node in nodes)
			{
				queue.Enqueue(node);
			}

			while (queue.Count > 0)
			{
				var current = queue.Dequeue();
				yield return current;

				foreach (var child in current.Children.OfType<TagTreeNodeViewModelBase>())
				{
					queue.Enqueue(child);
				}
			}
		}

		public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelf(this TagTreeNodeViewModel node)
		{
			var queue = new Queue<TagTreeNodeViewModel>();
			queue.Enqueue(node);

			while (queue.Count > 0)
			{
				yield return node = queue.Dequeue();

				foreach (var child in node.Children.OfType<TagTreeNodeViewModel>())
				{
					queue.Enqueue(child);
				}
			}
		}

		public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelf(this IEnumerable<TagTreeNodeViewModel> nodes)
		{
			var queue = new Queue<TagTreeNodeViewModel>();

			foreach (var node in nodes)
			{
				queue.Enqueue(node);
			}

			while (queue.Count > 0)
			{
				var current = queue.Dequeue();
				yield return current;

				foreach (var child in current.Children.OfType<TagTreeNodeViewModel>())
				{
					queue.Enqueue(child);
				}
			}
		}
	}
}
