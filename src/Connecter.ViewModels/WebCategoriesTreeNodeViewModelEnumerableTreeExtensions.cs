/*
 * Lifts single-node tree navigation to sequences of WebCategoriesTreeNodeViewModel items, so a
 * whole set of nodes can be walked at once. Each navigation method passes a lambda calling the
 * matching per-node method to a DrillDown iterator. DrillDown runs that lambda on every input node
 * and concatenates the results, and the generic forms keep only items of type T.
 */
namespace Connecter.ViewModels {
	using System;
	using System.Collections.Generic;

	public static class WebCategoriesTreeNodeViewModelEnumerableTreeExtensions {
		/// <summary>
		/// Lazy: nothing runs until the result is enumerated, so a null sequence fails only then.
		/// Output keeps input-node order and removes no duplicates.
		/// </summary>
		private static IEnumerable<WebCategoriesTreeNodeViewModel> DrillDown(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes, Func<WebCategoriesTreeNodeViewModel, IEnumerable<WebCategoriesTreeNodeViewModel>> function) {
			foreach (var node in nodes) {
				foreach (var child in function(node))
					yield return child;
			}
		}

		/// <summary>
		/// Walks like the untyped DrillDown but drops any item not of type T. Kept items still come
		/// back typed as the base view model, so callers needing T must cast again.
		/// </summary>
		public static IEnumerable<WebCategoriesTreeNodeViewModel> DrillDown<T>(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes, Func<WebCategoriesTreeNodeViewModel, IEnumerable<WebCategoriesTreeNodeViewModel>> function) where T : WebCategoriesTreeNodeViewModel {
			foreach (var node in nodes) {
				foreach (var child in function(node))
					if (child is T) yield return (T)child;
			}
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> Descendants(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) {
			// With no type argument, this binds to the private untyped DrillDown.
			return nodes.DrillDown(i => i.Descendants());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> DescendantsAndSelf(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) {
			return nodes.DrillDown(i => i.DescendantsAndSelf());
		}

		/// <summary>
		/// Shared ancestors repeat: for siblings A and B under parent P, P is yielded once for A
		/// and again for B.
		/// </summary>
		public static IEnumerable<WebCategoriesTreeNodeViewModel> Ancestors(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) {
			return nodes.DrillDown(i => i.Ancestors());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> AncestorsAndSelf(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) {
			return nodes.DrillDown(i => i.AncestorsAndSelf());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> Elements(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) {
			return nodes.DrillDown(i => i.Elements());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsAndSelf(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) {
			return nodes.DrillDown(i => i.ElementsAndSelf());
		}

		/// <summary>
		/// Filtering comes after the per-node walk, so every descendant is still visited and only
		/// the yielded items are limited to T.
		/// </summary>
		public static IEnumerable<WebCategoriesTreeNodeViewModel> Descendants<T>(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) where T : WebCategoriesTreeNodeViewModel {
			return nodes.DrillDown<T>(i => i.Descendants());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> DescendantsAndSelf<T>(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) where T : WebCategoriesTreeNodeViewModel {
			return nodes.DrillDown<T>(i => i.DescendantsAndSelf());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> Ancestors<T>(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) where T : WebCategoriesTreeNodeViewModel {
			return nodes.DrillDown<T>(i => i.Ancestors());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> AncestorsAndSelf<T>(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) where T : WebCategoriesTreeNodeViewModel {
			return nodes.DrillDown<T>(i => i.AncestorsAndSelf());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> Elements<T>(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) where T : WebCategoriesTreeNodeViewModel {
			return nodes.DrillDown<T>(i => i.Elements());
		}

		public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsAndSelf<T>(this IEnumerable<WebCategoriesTreeNodeViewModel> nodes) where T : WebCategoriesTreeNodeViewModel {
			return nodes.DrillDown<T>(i => i.ElementsAndSelf());
		}
	}
}
