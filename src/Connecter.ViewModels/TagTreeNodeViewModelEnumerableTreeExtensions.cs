/*
 * Lifts single-node tree queries to sequences of TagTreeNodeViewModel: each method runs a query on
 * every input node in turn and concatenates the results in input order. All results are produced
 * lazily by iterators, so neither the inputs nor the per-node queries are touched until
 * enumeration. Results are never de-duplicated, so inputs whose results overlap yield the shared
 * nodes once per input. The typed overloads keep only results of type T, yet still return the base
 * node type. The breadth-first method instead walks with a queue rather than delegating.
 */
using System;
using System.Collections.Generic;

namespace Connecter.ViewModels {
	public static class TagTreeNodeViewModelEnumerableTreeExtensions {
		/// <summary>
		/// Private helper behind the untyped queries: the calls below without a type argument bind
		/// to it, not to the generic overload.
		/// </summary>
		private static IEnumerable<TagTreeNodeViewModel> DrillDown(this IEnumerable<TagTreeNodeViewModel> nodes, Func<TagTreeNodeViewModel, IEnumerable<TagTreeNodeViewModel>> function) {
			foreach (var node in nodes) {
				foreach (var subnode in function(node)) {
					yield return subnode;
				}
			}
		}

		/// <summary>
		/// Filters each result by runtime type; with inputs [A, B] and results [A1(T), A2] and
		/// [B1(T)], it yields A1 then B1.
		/// </summary>
		public static IEnumerable<TagTreeNodeViewModel> DrillDown<T>(this IEnumerable<TagTreeNodeViewModel> nodes, Func<TagTreeNodeViewModel, IEnumerable<TagTreeNodeViewModel>> function) where T : TagTreeNodeViewModel {
			foreach (var node in nodes) {
				foreach (var subnode in function(node)) {
					// Results of other types are skipped silently, not thrown on.
					if (subnode is T) {
						yield return (T)subnode;
					}
				}
			}
		}

		public static IEnumerable<TagTreeNodeViewModel> Descendants(this IEnumerable<TagTreeNodeViewModel> nodes) {
			return DrillDown(nodes, i => i.Descendants());
		}

		public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelf(this IEnumerable<TagTreeNodeViewModel> nodes) {
			return DrillDown(nodes, i => i.DescendantsAndSelf());
		}

		public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelfBreadthFirst(this IEnumerable<TagTreeNodeViewModel> nodes) {
			// The queue is seeded with every input, so all inputs are yielded before any node
			// returned by their Elements; inputs [A, B] with A giving [A1, A2] yield A, B, A1, A2.
			var queue = new Queue<TagTreeNodeViewModel>(nodes);
			while (queue.Count > 0) {
				var item = queue.Dequeue();
				yield return item;
				// Nothing marks visited nodes, so a node enqueued twice is yielded twice.
				foreach (var child in item.Elements()) {
					queue.Enqueue(child);
				}
			}
		}

		public static IEnumerable<TagTreeNodeViewModel> Ancestors(this IEnumerable<TagTreeNodeViewModel> nodes) {
			return DrillDown(nodes, i => i.Ancestors());
		}

		public static IEnumerable<TagTreeNodeViewModel> AncestorsAndSelf(this IEnumerable<TagTreeNodeViewModel> nodes) {
			return DrillDown(nodes, i => i.AncestorsAndSelf());
		}

		public static IEnumerable<TagTreeNodeViewModel> Elements(this IEnumerable<TagTreeNodeViewModel> nodes) {
			return DrillDown(nodes, i => i.Elements());
		}

		public static IEnumerable<TagTreeNodeViewModel> ElementsAndSelf(this IEnumerable<TagTreeNodeViewModel> nodes) {
			return DrillDown(nodes, i => i.ElementsAndSelf());
		}

		public static IEnumerable<TagTreeNodeViewModel> Descendants<T>(this IEnumerable<TagTreeNodeViewModel> nodes) where T : TagTreeNodeViewModel {
			return DrillDown<T>(nodes, i => i.Descendants());
		}

		public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelf<T>(this IEnumerable<TagTreeNodeViewModel> nodes) where T : TagTreeNodeViewModel {
			return DrillDown<T>(nodes, i => i.DescendantsAndSelf());
		}

		public static IEnumerable<TagTreeNodeViewModel> Ancestors<T>(this IEnumerable<TagTreeNodeViewModel> nodes) where T : TagTreeNodeViewModel {
			return DrillDown<T>(nodes, i => i.Ancestors());
		}

		public static IEnumerable<TagTreeNodeViewModel> AncestorsAndSelf<T>(this IEnumerable<TagTreeNodeViewModel> nodes) where T : TagTreeNodeViewModel {
			return DrillDown<T>(nodes, i => i.AncestorsAndSelf());
		}

		public static IEnumerable<TagTreeNodeViewModel> Elements<T>(this IEnumerable<TagTreeNodeViewModel> nodes) where T : TagTreeNodeViewModel {
			return DrillDown<T>(nodes, i => i.Elements());
		}

		public static IEnumerable<TagTreeNodeViewModel> ElementsAndSelf<T>(this IEnumerable<TagTreeNodeViewModel> nodes) where T : TagTreeNodeViewModel {
			return DrillDown<T>(nodes, i => i.ElementsAndSelf());
		}
	}
}
