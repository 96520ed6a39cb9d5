/*
 * Offers tree navigation (parent, children, siblings, ancestors, descendants) over
 * TagTreeNodeViewModel nodes without reading the nodes themselves: every structural question goes
 * to one ITreeAdapter resolved from CompositionCore. Depth-first walks use an explicit stack and
 * breadth-first walks a queue. The "AndSelf" variants yield the node before the base sequence, and
 * the generic variants filter a base sequence by runtime type. Most methods are lazy iterators, so
 * the adapter is queried only as the caller enumerates.
 */
#pragma warning disable 1591

namespace Connecter.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Connecter.Composition;
    using sybelio.Collections;

    public static class TagTreeNodeViewModelTreeExtensions
    {
        /// <summary>
        /// Shared by every method and resolved once. If resolution throws, the static constructor
        /// fails and any later call into this class raises TypeInitializationException.
        /// </summary>
        private static readonly ITreeAdapter<TagTreeNodeViewModel> mAdapter;

        static TagTreeNodeViewModelTreeExtensions()
        {
            mAdapter = CompositionCore.Get<ITreeAdapter<TagTreeNodeViewModel>>();
        }

        public static TagTreeNodeViewModel Parent(this TagTreeNodeViewModel node)
        {
            return mAdapter.Parent(node);
        }

        public static IEnumerable<TagTreeNodeViewModel> Descendants(this TagTreeNodeViewModel node)
        {
            // The children are reversed before building the stack so the first child ends on top
            // and is popped first. Children A, B, C give A, then A's subtree, then B and C, which
            // is pre-order in child order.
            var stack = new Stack<TagTreeNodeViewModel>(Enumerable.Reverse(mAdapter.Children(node)));
            while (stack.Count > 0)
            {
                var i = stack.Pop();
                yield return i;
                var childrenCount = mAdapter.ChildrenCount(i);
                // Pushing from the last index down leaves index 0 on top. With three children,
                // indices 2, 1, 0 are pushed and child 0 is popped next.
                for (var childIndex = childrenCount - 1; childIndex >= 0; childIndex--)
                {
                    stack.Push(mAdapter.GetChild(i, childIndex));
                }
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> DescendantsBreadthFirst(this TagTreeNodeViewModel node)
        {
            // A node's children are enqueued only after it is yielded. So every node at depth 1
            // comes out before any at depth 2, and the starting node is excluded.
            var queue = new Queue<TagTreeNodeViewModel>(mAdapter.Children(node));
            while (queue.Count > 0)
            {
                var i = queue.Dequeue();
                yield return i;
                foreach (var child in mAdapter.Children(i))
                {
                    queue.Enqueue(child);
                }
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelf(this TagTreeNodeViewModel node)
        {
            yield return node;
            foreach (var descendant in node.Descendants())
            {
                yield return descendant;
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelfBreadthFirst(this TagTreeNodeViewModel node)
        {
            yield return node;
            foreach (var descendant in node.DescendantsBreadthFirst())
            {
                yield return descendant;
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> Ancestors(this TagTreeNodeViewModel node)
        {
            // Starts at the parent so the node itself is excluded. The walk ends when the adapter
            // returns null for a root.
            var parent = mAdapter.Parent(node);
            while (parent != null)
            {
                yield return parent;
                parent = mAdapter.Parent(parent);
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> AncestorsAndSelf(this TagTreeNodeViewModel node)
        {
            yield return node;
            foreach (var ancestor in node.Ancestors())
            {
                yield return ancestor;
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> Elements(this TagTreeNodeViewModel node)
        {
            // Returns the adapter's sequence directly rather than through an iterator, so the
            // adapter is called immediately when Elements is invoked, not on enumeration.
            return mAdapter.Children(node);
        }

        public static IEnumerable<TagTreeNodeViewModel> ElementsAndSelf(this TagTreeNodeViewModel node)
        {
            yield return node;
            foreach (var element in node.Elements())
            {
                yield return element;
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> ElementsBeforeSelf(this TagTreeNodeViewModel node)
        {
            var parent = mAdapter.Parent(node);
            // A node without a parent yields nothing. Otherwise siblings are yielded until the
            // first one that Equals the node.
            if (parent != null)
            {
                foreach (var sibling in parent.Elements())
                {
                    if (sibling.Equals(node))
                        break;

                    yield return sibling;
                }
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> ElementsAfterSelf(this TagTreeNodeViewModel node)
        {
            var parent = mAdapter.Parent(node);
            if (parent != null)
            {
                // Siblings are yielded only after the first one equal to the node. If no child of
                // the parent equals the node, nothing is yielded.
                var passedSelf = false;
                foreach (var sibling in parent.Elements())
                {
                    if (passedSelf)
                    {
                        yield return sibling;
                    }
                    else if (sibling.Equals(node))
                    {
                        passedSelf = true;
                    }
                }
            }
        }

        public static IEnumerable<TagTreeNodeViewModel> Descendants<T>(this TagTreeNodeViewModel node)
        {
            // T is tested only with "is", so the element type stays TagTreeNodeViewModel and Cast
            // changes nothing. Only nodes whose runtime type is or derives from T pass, and null
            // entries are dropped because "is" is false for null.
            return node.Descendants().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }

        public static IEnumerable<TagTreeNodeViewModel> ElementsBeforeSelf<T>(this TagTreeNodeViewModel node)
        {
            return node.ElementsBeforeSelf().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }

        public static IEnumerable<TagTreeNodeViewModel> ElementsAfterSelf<T>(this TagTreeNodeViewModel node)
        {
            return node.ElementsAfterSelf().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }

        public static IEnumerable<TagTreeNodeViewModel> DescendantsAndSelf<T>(this TagTreeNodeViewModel node)
        {
            return node.DescendantsAndSelf().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }

        public static IEnumerable<TagTreeNodeViewModel> Ancestors<T>(this TagTreeNodeViewModel node)
        {
            return node.Ancestors().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }

        public static IEnumerable<TagTreeNodeViewModel> AncestorsAndSelf<T>(this TagTreeNodeViewModel node)
        {
            return node.AncestorsAndSelf().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }

        public static IEnumerable<TagTreeNodeViewModel> Elements<T>(this TagTreeNodeViewModel node)
        {
            return node.Elements().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }

        public static IEnumerable<TagTreeNodeViewModel> ElementsAndSelf<T>(this TagTreeNodeViewModel node)
        {
            return node.ElementsAndSelf().Where(i => i is T).Cast<TagTreeNodeViewModel>();
        }
    }
}
