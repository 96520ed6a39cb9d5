/*
 * Extension methods that walk a tree of IWebCategory nodes along LINQ-to-XML style axes.
 * Descendants can go depth-first or breadth-first, ancestors follow the Parent chain, and elements
 * are direct children or siblings before or after a node. Every method except Elements is a lazy
 * iterator, so the tree is read only as the caller enumerates. The AndSelf variants yield the node
 * first and then hand off to the plain axis. The generic overloads filter those same sequences by
 * runtime type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects.WebProducts
{
    public static class IWebCategoryTreeExtensions
    {

        /// <summary>
        /// Yields descendants in pre-order, left to right, using an explicit stack rather than
        /// recursion. Children are pushed in reverse index order so that child 0 pops first. For a
        /// root with children A and B, where A has child A1, the stack goes [B, A], then pops A and
        /// pushes A1, then pops A1 and B, giving A, A1, B.
        /// </summary>
        public static IEnumerable<IWebCategory> Descendants(this IWebCategory node)
        {
            var stack = new Stack<IWebCategory>();
            for (int i = node.ChildrenCount - 1; i >= 0; i--)
                stack.Push(node.GetChild(i));

            while (stack.Count > 0)
            {
                var current = stack.Pop();
                yield return current;

                for (int i = current.ChildrenCount - 1; i >= 0; i--)
                    stack.Push(current.GetChild(i));
            }
        }

        /// <summary>
        /// Yields descendants level by level through a queue. For the same tree (root with A and B,
        /// A with child A1), the order is A, B, A1. The starting node itself is never yielded.
        /// </summary>
        public static IEnumerable<IWebCategory> DescendantsBreadthFirst(this IWebCategory node)
        {
            var q = new Queue<IWebCategory>(node.Children);

            while (q.Count > 0)
            {
                var current = q.Dequeue();
                yield return current;

                foreach (IWebCategory child in current.Children)
                    q.Enqueue(child);
            }
        }

        public static IEnumerable<IWebCategory> DescendantsAndSelf(this IWebCategory node)
        {
            yield return node;

            foreach (IWebCategory descendant in node.Descendants())
                yield return descendant;
        }

        public static IEnumerable<IWebCategory> DescendantsAndSelfBreadthFirst(this IWebCategory node)
        {
            yield return node;

            foreach (IWebCategory descendant in node.DescendantsBreadthFirst())
                yield return descendant;
        }

        /// <summary>
        /// Starts at the parent, so the node itself is excluded, and stops at the first null
        /// Parent. A root yields nothing.
        /// </summary>
        public static IEnumerable<IWebCategory> Ancestors(this IWebCategory node)
        {
            IWebCategory current = node.Parent;

            while (current != null)
            {
                yield return current;
                current = current.Parent;
            }
        }

        public static IEnumerable<IWebCategory> AncestorsAndSelf(this IWebCategory node)
        {
            yield return node;

            foreach (IWebCategory ancestor in node.Ancestors())
                yield return ancestor;
        }

        /// <summary>
        /// Returns the Children sequence itself rather than wrapping it in an iterator.
        /// </summary>
        public static IEnumerable<IWebCategory> Elements(this IWebCategory node)
        {
            return node.Children;
        }

        public static IEnumerable<IWebCategory> ElementsAndSelf(this IWebCategory node)
        {
            yield return node;

            foreach (IWebCategory element in node.Elements())
                yield return element;
        }

        /// <summary>
        /// Yields the siblings before this node in the parent's child order, stopping at the first
        /// sibling that Equals the node. A root yields nothing. If no sibling matches, every child
        /// of the parent is yielded.
        /// </summary>
        public static IEnumerable<IWebCategory> ElementsBeforeSelf(this IWebCategory node)
        {
            IWebCategory parent = node.Parent;

            if (parent != null)
            {
                foreach (IWebCategory element in parent.Elements())
                {
                    if (element.Equals(node))
                        break;

                    yield return element;
                }
            }
        }

        /// <summary>
        /// The flag turns on at the first sibling that Equals the node, and that sibling itself is
        /// skipped. If no sibling matches, nothing is yielded.
        /// </summary>
        public static IEnumerable<IWebCategory> ElementsAfterSelf(this IWebCategory node)
        {
            if (node.Parent != null)
            {
                bool after = false;

                foreach (IWebCategory element in node.Parent.Elements())
                {
                    if (after)
                        yield return element;
                    else if (element.Equals(node))
                        after = true;
                    
                }
            }
        }

        /// <summary>
        /// Keeps nodes whose runtime type is T or derives from it. The result stays typed as
        /// IWebCategory, so callers must still cast to T.
        /// </summary>
        public static IEnumerable<IWebCategory> Descendants<T>(this IWebCategory node)
        {
            return Descendants(node).Where(i => i is T).Cast<IWebCategory>();
        }

        public static IEnumerable<IWebCategory> ElementsBeforeSelf<T>(this IWebCategory node)
        {
            return ElementsBeforeSelf(node).Where(i => i is T).Cast<IWebCategory>();
        }

        public static IEnumerable<IWebCategory> ElementsAfterSelf<T>(this IWebCategory node)
        {
            return ElementsAfterSelf(node).Where(i => i is T).Cast<IWebCategory>();
        }

        public static IEnumerable<IWebCategory> DescendantsAndSelf<T>(this IWebCategory node)
        {
            return DescendantsAndSelf(node).Where(i => i is T).Cast<IWebCategory>();
        }

        public static IEnumerable<IWebCategory> Ancestors<T>(this IWebCategory node)
        {
            return Ancestors(node).Where(i => i is T).Cast<IWebCategory>();
        }

        public static IEnumerable<IWebCategory> AncestorsAndSelf<T>(this IWebCategory node)
        {
            return AncestorsAndSelf(node).Where(i => i is T).Cast<IWebCategory>();
        }

        public static IEnumerable<IWebCategory> Elements<T>(this IWebCategory node)
        {
            return Elements(node).Where(i => i is T).Cast<IWebCategory>();
        }

        public static IEnumerable<IWebCategory> ElementsAndSelf<T>(this IWebCategory node)
        {
            return ElementsAndSelf(node).Where(i => i is T).Cast<IWebCategory>();
        }
    }

}
