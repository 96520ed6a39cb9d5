/*
 * Extension methods that walk a tree of WebCategoriesTreeNodeViewModel nodes, with axes named like
 * LINQ to XML's (descendants, ancestors, children and siblings). Every structural question goes
 * through one shared adapter that supplies children, child count, child by index and parent. The
 * composite axes are built from the basic ones, and the generic overloads filter those same
 * sequences. All sequences are lazy, so the tree is read only as the caller enumerates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Connecter.ViewModels
{
    public static class WebCategoriesTreeNodeViewModelTreeExtensions
    {
        /// <summary>
        /// Shared by every method here; each traversal asks this adapter for a node's children,
        /// child count, child by index or parent.
        /// </summary>
        private static readonly sybelio.Collections.ITreeAdapter<WebCategoriesTreeNodeViewModel> mAdapter = Composition.CompositionCore.Get<sybelio.Collections.ITreeAdapter<WebCategoriesTreeNodeViewModel>>();
        /// <summary>
        /// Depth-first pre-order without recursion, so deep trees do not grow the call stack; the
        /// node itself is not yielded.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> Descendants(this WebCategoriesTreeNodeViewModel node)
        {
            // Children are pushed in reverse so the first child is popped first; for children A, B
            // where A has A1, A2 the order is A, A1, A2, B.
            var stack = new Stack<WebCategoriesTreeNodeViewModel>(Enumerable.Reverse(mAdapter.Children(node)));

            while (stack.Count > 0)
            {
                var i = stack.Pop();

                yield return i;

                var childCount = mAdapter.ChildrenCount(i);

                // Pushing from the last index down keeps each node's children in left-to-right
                // order when popped.
                for (var n = childCount - 1; n >= 0; n--)
                {
                    stack.Push(mAdapter.GetChild(i, n));
                }
            }
        }

        /// <summary>
        /// Level order: with the same tree as above this yields A, B, A1, A2.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> DescendantsBreadthFirst(this WebCategoriesTreeNodeViewModel node)
        {
            var queue = new Queue<WebCategoriesTreeNodeViewModel>(mAdapter.Children(node));

            while (queue.Count > 0)
            {
                var el = queue.Dequeue();

                yield return el;

                foreach (var child in mAdapter.Children(el))
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Yields the node first, then the depth-first descendants.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> DescendantsAndSelf(this WebCategoriesTreeNodeViewModel node)
        {
            yield return node;

            foreach (var i in node.Descendants())
            {
                yield return i;
            }
        }

        /// <summary>
        /// Yields the node first, then the breadth-first descendants.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> DescendantsAndSelfBreadthFirst(this WebCategoriesTreeNodeViewModel node)
        {
            yield return node;

            foreach (var i in node.DescendantsBreadthFirst())
            {
                yield return i;
            }
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> Ancestors(this WebCategoriesTreeNodeViewModel node)
        {
            // Climbs parent links until the adapter returns null, so the nearest parent comes
            // first and the root last; a root yields nothing.
            for (var i = mAdapter.Parent(node); i != null; i = mAdapter.Parent(i))
            {
                yield return i;
            }
        }

        /// <summary>
        /// The node comes first, followed by its parent chain.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> AncestorsAndSelf(this WebCategoriesTreeNodeViewModel node)
        {
            yield return node;

            foreach (var i in node.Ancestors())
            {
                yield return i;
            }
        }

        /// <summary>
        /// Only the direct children, passed straight through from the adapter.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> Elements(this WebCategoriesTreeNodeViewModel node)
        {
            return mAdapter.Children(node);
        }

        /// <summary>
        /// The node comes first, then its direct children only.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsAndSelf(this WebCategoriesTreeNodeViewModel node)
        {
            yield return node;

            foreach (var i in node.Elements())
            {
                yield return i;
            }
        }

        /// <summary>
        /// Siblings that come before the node, in the parent's child order; a node without a parent
        /// yields nothing.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsBeforeSelf(this WebCategoriesTreeNodeViewModel node)
        {
            var parent = mAdapter.Parent(node);

            if (parent != null)
            {
                foreach (var i in mAdapter.Children(parent))
                {
                    // The comparison uses Equals, and the walk stops at the first match, so the
                    // node itself is never yielded.
                    if (i.Equals(node)) yield break;
                    yield return i;
                }
            }
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsAfterSelf(this WebCategoriesTreeNodeViewModel node)
        {
            var parent = mAdapter.Parent(node);

            if (parent != null)
            {
                // The flag is set only after the yield check, so the matching node is skipped and
                // only the siblings after it are returned.
                var after = false;

                foreach (var i in mAdapter.Children(parent))
                {
                    if (after) yield return i;
                    if (i.Equals(node)) after = true;
                }
            }
        }

        /// <summary>
        /// Each generic overload keeps only items whose runtime type is T and casts back to the
        /// node type, so T filters but never changes the element type.
        /// </summary>
        public static IEnumerable<WebCategoriesTreeNodeViewModel> Descendants<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.Descendants().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }    

        public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsBeforeSelf<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.ElementsBeforeSelf().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsAfterSelf<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.ElementsAfterSelf().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> DescendantsAndSelf<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.DescendantsAndSelf().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> Ancestors<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.Ancestors().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> AncestorsAndSelf<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.AncestorsAndSelf().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> Elements<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.Elements().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }

        public static IEnumerable<WebCategoriesTreeNodeViewModel> ElementsAndSelf<T>(this WebCategoriesTreeNodeViewModel node)
        {
            return node.ElementsAndSelf().Where(i => i is T).Cast<WebCategoriesTreeNodeViewModel>();
        }
    }
}
