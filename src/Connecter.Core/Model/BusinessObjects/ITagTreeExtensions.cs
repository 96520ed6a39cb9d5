/*
 * Provides LINQ to XML style axis queries over an ITag tree, built only on Children,
 * ChildrenCount, GetChild and Parent. Descendants walks depth-first and DescendantsBreadthFirst
 * walks level by level, and the AndSelf variants put the starting node first. Sibling queries use
 * the parent's child order and stop or start at the first child equal to the node. The generic
 * overloads filter one of these sequences by runtime type. Most are iterators, so nothing is read
 * until enumeration begins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    public static class ITagTreeExtensions
    {
        public static IEnumerable<ITag> Descendants(this ITag node)
        {
            // Seeding the stack with the children reversed puts the first child on top, so the
            // walk is pre-order in child order. Example: root children A, B, where A has A1, A2,
            // yields A, A1, A2, B. The start node itself is never yielded.
            var stack = new Stack<ITag>(Enumerable.Reverse(node.Children));
            while (stack.Count > 0)
            {
                var n = stack.Pop();
                yield return n;

                var count = n.ChildrenCount;
                // Pushing from the last index down leaves child 0 on top, keeping the same order
                // as the seeding step.
                for (int i = count - 1; i >= 0; i--)
                {
                    stack.Push(n.GetChild(i));
                }
            }
        }

        public static IEnumerable<ITag> DescendantsBreadthFirst(this ITag node)
        {
            // For the same tree as Descendants, this yields A, B, A1, A2.
            var queue = new Queue<ITag>(node.Children);

            while (queue.Count > 0)
            {
                var n = queue.Dequeue();
                yield return n;

                foreach (ITag child in n.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        public static IEnumerable<ITag> DescendantsAndSelf(this ITag node)
        {
            yield return node;

            foreach (var descendant in node.Descendants())
                yield return descendant;
        }

        public static IEnumerable<ITag> DescendantsAndSelfBreadthFirst(this ITag node)
        {
            yield return node;

            foreach (var descendant in node.DescendantsBreadthFirst())
                yield return descendant;
        }

        public static IEnumerable<ITag> Ancestors(this ITag node)
        {
            // Yields the nearest parent first and the root last, so a root node gives an empty
            // sequence.
            for (var n = node.Parent; n != null; n = n.Parent)
                yield return n;
        }

        public static IEnumerable<ITag> AncestorsAndSelf(this ITag node)
        {
            yield return node;

            foreach (var ancestor in node.Ancestors())
                yield return ancestor;
        }

        public static IEnumerable<ITag> Elements(this ITag node)
        {
            // Returns the Children sequence itself rather than an iterator, so it is not deferred
            // like the other axes.
            return node.Children;
        }

        public static IEnumerable<ITag> ElementsAndSelf(this ITag node)
        {
            yield return node;

            foreach (var child in node.Children)
                yield return child;
        }

        public static IEnumerable<ITag> ElementsBeforeSelf(this ITag node)
        {
            // A node without a parent has no siblings, so the sequence is empty.
            if (node.Parent == null)
                yield break;

            // Stops at the first child equal to node. If no child matches, every sibling is
            // returned.
            foreach (var n in node.Parent.Children)
            {
                // save the reference comparison as last
                if (n.Equals(node))
                    yield break;

                yield return n;
            }
        }

        public static IEnumerable<ITag> ElementsAfterSelf(this ITag node)
        {
            if (node.Parent == null)
                yield break;

            // Stays false until the first equal child is passed, so the node itself is excluded.
            // If it never matches, nothing is yielded.
            bool afterSelf = false;
            foreach (var n in node.Parent.Children)
            {
                if (afterSelf)
                {
                    yield return n;
                    continue;
                }

                // save the reference comparison as last
                if (n.Equals(node))
                    afterSelf = true;
            }
        }

        // Typed
        public static IEnumerable<ITag> Descendants<T>(this ITag node)
        {
            // The filter tests each node against T, but the result stays typed as ITag, so callers
            // still cast to reach T members.
            return Descendants(node).Where(i => i is T).Cast<ITag>();
        }

        public static IEnumerable<ITag> ElementsBeforeSelf<T>(this ITag node)
        {
            return ElementsBeforeSelf(node).Where(i => i is T).Cast<ITag>();
        }

        public static IEnumerable<ITag> ElementsAfterSelf<T>(this ITag node)
        {
            return ElementsAfterSelf(node).Where(i => i is T).Cast<ITag>();
        }

        public static IEnumerable<ITag> DescendantsAndSelf<T>(this ITag node)
        {
            return DescendantsAndSelf(node).Where(i => i is T).Cast<ITag>();
        }

        public static IEnumerable<ITag> Ancestors<T>(this ITag node)
        {
            return Ancestors(node).Where(i => i is T).Cast<ITag>();
        }

        public static IEnumerable<ITag> AncestorsAndSelf<T>(this ITag node)
        {
            return AncestorsAndSelf(node).Where(i => i is T).Cast<ITag>();
        }

        public static IEnumerable<ITag> Elements<T>(this ITag node)
        {
            return Elements(node).Where(i => i is T).Cast<ITag>();
        }

        public static IEnumerable<ITag> ElementsAndSelf<T>(this ITag node)
        {
            return ElementsAndSelf(node).Where(i => i is T).Cast<ITag>();
        }
    }
}
