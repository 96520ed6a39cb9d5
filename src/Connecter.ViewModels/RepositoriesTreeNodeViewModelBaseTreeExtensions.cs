/*
 * Extension methods that walk a tree of RepositoriesTreeNodeViewModelBase nodes (parent, children,
 * siblings, ancestors and descendants) by asking one shared ITreeAdapter for the structure instead
 * of reading it from the nodes. The adapter is fetched once from CompositionCore when the class is
 * first used, so it must be registered before any of these methods is called. Most walks are lazy
 * iterators that read the adapter only while being enumerated, and re-read it on each new
 * enumeration. The generic overloads run the untyped walks and keep only nodes whose runtime type
 * passes `is T`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio.Collections;
using Connecter.Composition;
namespace Connecter.ViewModels {
	/// <summary>
	/// Convenience extensions over RepositoriesTreeNodeViewModelBase which work on items
	/// of type T, where T is a RepositoriesTreeNodeViewModelBase or one that can be cast to or from
	/// an instance of RepositoriesTreeNodeViewModelBase.
	/// </summary>
	public static class RepositoriesTreeNodeViewModelBaseTreeExtensions {
		/// <summary>
		/// Every method in this class reads the tree only through this adapter.
		/// </summary>
		private static readonly ITreeAdapter<RepositoriesTreeNodeViewModelBase> mAdapter;

		static RepositoriesTreeNodeViewModelBaseTreeExtensions() {
			// If this lookup throws, type initialization fails and every later call into the class
			// throws TypeInitializationException.
			mAdapter = CompositionCore.Get<ITreeAdapter<RepositoriesTreeNodeViewModelBase>>();
		}

		public static RepositoriesTreeNodeViewModelBase Parent(this RepositoriesTreeNodeViewModelBase node) {
			return mAdapter.Parent(node);
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Descendants(this RepositoriesTreeNodeViewModelBase node) {
			// Children are reversed before being pushed so the first child is popped first, which
			// gives pre-order. For a node with children A and B, where A has child A1, this yields
			// A, A1, B. The starting node itself is not yielded.
			var stack = new Stack<RepositoriesTreeNodeViewModelBase>(Enumerable.Reverse(mAdapter.Children(node)));
			while (stack.Count > 0) {
				var n = stack.Pop();
				yield return n;
				var count = mAdapter.ChildrenCount(n);
				// Pushing from the last index down keeps the same left-to-right order for deeper
				// levels.
				for (var i = count - 1; i >= 0; i--) {
					stack.Push(mAdapter.GetChild(n, i));
				}
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DescendantsBreadthFirst(
		    this RepositoriesTreeNodeViewModelBase node) {
			// The queue yields level by level. With the same tree as above this yields A, B, A1.
			var queue = new Queue<RepositoriesTreeNodeViewModelBase>(mAdapter.Children(node));
			while (queue.Count > 0) {
				var n = queue.Dequeue();
				yield return n;
				foreach (var child in mAdapter.Children(n)) {
					queue.Enqueue(child);
				}
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DescendantsAndSelf(this RepositoriesTreeNodeViewModelBase node) {
			yield return node;
			foreach (var descendant in node.Descendants()) {
				yield return descendant;
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DescendantsAndSelfBreadthFirst(this RepositoriesTreeNodeViewModelBase node) {
			yield return node;
			foreach (var descendantAndSelf in node.DescendantsBreadthFirst()) {
				yield return descendantAndSelf;
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Ancestors(this RepositoriesTreeNodeViewModelBase node) {
			var parent = mAdapter.Parent(node);
			// The walk ends when the adapter returns null, so a root node yields nothing.
			while (parent != null) {
				yield return parent;
				parent = mAdapter.Parent(parent);
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> AncestorsAndSelf(this RepositoriesTreeNodeViewModelBase node) {
			yield return node;
			foreach (var ancestor in node.Ancestors()) {
				yield return ancestor;
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Elements(this RepositoriesTreeNodeViewModelBase node) {
			// Unlike the other walks this is not deferred by an iterator; the adapter's own
			// sequence is returned as is.
			return mAdapter.Children(node);
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsAndSelf(this RepositoriesTreeNodeViewModelBase node) {
			yield return node;
			foreach (var element in node.Elements()) {
				yield return element;
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsBeforeSelf(this RepositoriesTreeNodeViewModelBase node) {
			var parent = mAdapter.Parent(node);
			// A node without a parent has no siblings, so the result is empty.
			if (parent == null) {
				yield break;
			}
			foreach (var element in parent.Elements()) {
				// The match uses Equals. If the node is not found among its parent's children,
				// every child is yielded. For siblings A, B, C and node B, this yields A.
				if (element.Equals(node)) {
					break;
				}
				yield return element;
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsAfterSelf(this RepositoriesTreeNodeViewModelBase node) {
			var parent = mAdapter.Parent(node);
			if (parent == null) {
				yield break;
			}
			var isAfter = false;
			foreach (var element in parent.Elements()) {
				// The flag is tested before the match is checked, so the node itself is skipped.
				// For siblings A, B, C and node B, this yields C. If the node is never matched,
				// nothing is yielded.
				if (isAfter) {
					yield return element;
				}
				if (element.Equals(node)) {
					isAfter = true;
				}
			}
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Descendants<T>(this RepositoriesTreeNodeViewModelBase node) {
			// `i is T` is false for null. The Cast only keeps the base element type, so callers
			// still receive RepositoriesTreeNodeViewModelBase values rather than T.
			return node.Descendants().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsBeforeSelf<T>(this RepositoriesTreeNodeViewModelBase node) {
			return node.ElementsBeforeSelf().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsAfterSelf<T>(this RepositoriesTreeNodeViewModelBase node) {
			return node.ElementsAfterSelf().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DescendantsAndSelf<T>(this RepositoriesTreeNodeViewModelBase node) {
			return node.DescendantsAndSelf().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Ancestors<T>(this RepositoriesTreeNodeViewModelBase node) {
			return node.Ancestors().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> AncestorsAndSelf<T>(this RepositoriesTreeNodeViewModelBase node) {
			return node.AncestorsAndSelf().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Elements<T>(this RepositoriesTreeNodeViewModelBase node) {
			return node.Elements().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}

		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsAndSelf<T>(this RepositoriesTreeNodeViewModelBase node) {
			return node.ElementsAndSelf().Where(i => i is T).Cast<RepositoriesTreeNodeViewModelBase>();
		}
	}
}
