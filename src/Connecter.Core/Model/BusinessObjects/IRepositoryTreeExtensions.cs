using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Contains extensions for browsing an IRepository tree
    /// </summary>
    public static class IRepositoryTreeExtensions
    {
        #region IRepository
        /// <summary>
        /// Returns the descendant nodes in a node tree in depth first order
        /// </summary>
        /// <param name="node">The node to get the descendants for</param>
        /// <returns>Returns the descendant nodes in a node tree in depth first order</returns>
        public static IEnumerable<IRepository> Descendants(this IRepository node)
        {
            // The children are reversed before the Stack constructor pushes them, so the first
            // child ends up on top and is popped first. With children A, B, C of the start node, A
            // and its subtree come out before B and then C.
            var stack = new Stack<IRepository>(Enumerable.Reverse(node.Children));
            // This is a lazy iterator, so nothing is read, including node.Children, until the
            // first MoveNext. A null node therefore throws on enumeration, not at the call.
            // Changes to the tree during enumeration affect what is yielded.
            while (stack.Count > 0)
            {
                var nextNode = stack.Pop();
                yield return nextNode;

                var nodeChildrenCount = nextNode.ChildrenCount;
                // As at the first level, children are pushed from the highest index down so that
                // index 0 is popped first. A node with children X0, X1 therefore yields X0, then
                // X0's subtree, then X1.
                for (var i = nodeChildrenCount - 1; i >= 0; i--)
                {
                    stack.Push(nextNode.GetChild(i));
                }
            }
        }

        /// <summary>
        /// Returns the descendant nodes in a node tree in breadth first order
        /// </summary>
        /// <param name="node">The node to get the descendants for</param>
        /// <returns>Returns the descendant nodes in a node tree in breadth first order</returns>
        public static IEnumerable<IRepository> DescendantsBreadthFirst(this IRepository node)
        {
            // The queue holds nodes in discovery order, so all children of the start node come out
            // before any grandchild. The queue can grow to the width of the widest level of the
            // tree.
            var queue = new Queue<IRepository>(node.Children);
            while (queue.Count > 0)
            {
                var nextNode = queue.Dequeue();
                yield return nextNode;

                foreach (var child in nextNode.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Returns the descendant nodes in a node tree in depth first order, including the given node
        /// </summary>
        /// <param name="node">The node to get the descendants for</param>
        /// <returns>Returns the descendant nodes in a node tree in depth first order, 
        /// including the given node</returns>
        public static IEnumerable<IRepository> DescendantsAndSelf(this IRepository node)
        {
            // The node itself is yielded before any of its children are read, so it is always
            // first. It is yielded even if it has no children.
            yield return node;
            foreach (var descendant in node.Descendants())
            {
                yield return descendant;
            }
        }

        /// <summary>
        /// Returns the descendant nodes in a node tree in breadth first order, including the given node
        /// </summary>
        /// <param name="node">The node to get the descendants for</param>
        /// <returns>Returns the descendant nodes in a node tree in breadth first order, 
        /// including the given node</returns>
        public static IEnumerable<IRepository> DescendantsAndSelfBreadthFirst(this IRepository node)
        {
            yield return node;
            foreach (var descendant in node.DescendantsBreadthFirst())
            {
                yield return descendant;
            }
        }

        /// <summary>
        /// Returns the ancestors for a given node
        /// </summary>
        /// <param name="node">The node to get the ancestors for</param>
        /// <returns>Returns the ancestors for a given node</returns>
        public static IEnumerable<IRepository> Ancestors(this IRepository node)
        {
            var parent = node.Parent;
            // The walk ends only when a Parent is null, so the last node returned is the root. A
            // node with no parent yields nothing.
            while (parent != null)
            {
                yield return parent;
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Returns the ancestors for a given node, including the given node
        /// </summary>
        /// <param name="node">The node to get the ancestors for</param>
        /// <returns>Returns the ancestors for a given node, including the given node</returns>
        public static IEnumerable<IRepository> AncestorsAndSelf(this IRepository node)
        {
            // The node itself comes first, followed by its parent chain up to the root.
            yield return node;
            foreach (var ancestor in node.Ancestors())
            {
                yield return ancestor;
            }
        }

        /// <summary>
        /// Returns the child nodes for a given node
        /// </summary>
        /// <param name="node">The node to get the child nodes for</param>
        /// <returns>Returns the child nodes for a given node</returns>
        public static IEnumerable<IRepository> Elements(this IRepository node)
        {
            // Unlike the iterator methods, this reads node.Children immediately, so a null node
            // throws at the call. The sequence is returned as it stands, not copied.
            return node.Children;
        }

        /// <summary>
        /// Returns the child nodes for a given node, including the given node
        /// </summary>
        /// <param name="node">The node to get the child nodes for</param>
        /// <returns>Returns the child nodes for a given node, including the given node</returns>
        public static IEnumerable<IRepository> ElementsAndSelf(this IRepository node)
        {
            // The node itself comes first, followed by its direct children in their own order.
            yield return node;
            foreach (var element in node.Elements())
            {
                yield return element;
            }
        }

        /// <summary>
        /// Returns the nodes the same level as this node which are before this node
        /// </summary>
        /// <param name="node">The node to get the nodes before this node</param>
        /// <returns>Returns the nodes the same level as this node which are before this node</returns>
        public static IEnumerable<IRepository> ElementsBeforeSelf(this IRepository node)
        {
            var parent = node.Parent;
            // A node without a parent has no siblings, so the result is empty rather than an
            // error.
            if (parent == null) yield break;
            foreach (var element in parent.Elements())
            {
                // The loop stops at the first sibling equal to the node, which excludes the node
                // itself. If no sibling matches, every child of the parent is returned.
                if (element.Equals(node)) break;
                yield return element;
            }
        }

        /// <summary>
        /// Returns the nodes the same level as this node which are after this node
        /// </summary>
        /// <param name="node">The node to get the nodes after this node</param>
        /// <returns>Returns the nodes the same level as this node which are after this node</returns>
        public static IEnumerable<IRepository> ElementsAfterSelf(this IRepository node)
        {
            var parent = node.Parent;
            // A node without a parent has no siblings, so the result is empty.
            if (parent == null) yield break;
            var yielding = false;
            foreach (var element in parent.Elements())
            {
                if (yielding) yield return element;
                // The flag is set after the yield check, so the node itself is never returned;
                // only siblings after it are. If the node is not among its parent's children,
                // nothing is returned.
                if (element.Equals(node)) yielding = true;
            }
        }

        /// <summary>
        /// Returns the descendants of a node, which derive from the specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the descendants for</param>
        /// <returns>Returns the descendants of a node, which derive from the specified type</returns>
        public static IEnumerable<IRepository> Descendants<T>(this IRepository node)
        {
            // This filters with "is T", so T may be a class or an interface, and nulls never pass.
            // Results stay typed as IRepository, so callers still cast to use T's members. Order
            // is the same as the depth-first Descendants().
            return from i in node.Descendants() where i is T select (IRepository)i;
        }

        /// <summary>
        /// Returns the nodes the same level as this node which are before this node, 
        /// which derive from the specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the nodes before this node</param>
        /// <returns>Returns the nodes the same level as this node which are before this node, 
        /// which derive from the specified type</returns>
        public static IEnumerable<IRepository> ElementsBeforeSelf<T>(this IRepository node)
        {
            return from i in node.ElementsBeforeSelf() where i is T select (IRepository)i;
        }

        /// <summary>
        /// Returns the nodes the same level as this node which are after this node, 
        /// which derive from the specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the nodes after this node</param>
        /// <returns>Returns the nodes the same level as this node which are after this node, 
        /// which derive from the specified type</returns>
        public static IEnumerable<IRepository> ElementsAfterSelf<T>(this IRepository node)
        {
            return from i in node.ElementsAfterSelf() where i is T select (IRepository)i;
        }

        /// <summary>
        /// Returns the descendant nodes in a node tree, including the given node, 
        /// including nodes which derive from the specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the descendants for</param>
        /// <returns>Returns the descendant nodes in a node tree, including the given node, 
        /// including nodes which derive from the specified type</returns>
        public static IEnumerable<IRepository> DescendantsAndSelf<T>(this IRepository node)
        {
            // The start node is included only if it is itself a T.
            return from i in node.DescendantsAndSelf() where i is T select (IRepository)i;
        }

        /// <summary>
        /// Returns the ancestors for a given node, including ancestors which derive from 
        /// the specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the ancestors for</param>
        /// <returns>Returns the ancestors for a given node, including ancestors which derive 
        /// from the specified type</returns>
        public static IEnumerable<IRepository> Ancestors<T>(this IRepository node)
        {
            return from i in node.Ancestors() where i is T select (IRepository)i;
        }

        /// <summary>
        /// Returns the ancestors for a given node, including the given node, including ancestors which derive from 
        /// the specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the ancestors for</param>
        /// <returns>Returns the ancestors for a given node, including the given node, including ancestors which derive 
        /// from the specified type</returns>
        public static IEnumerable<IRepository> AncestorsAndSelf<T>(this IRepository node)
        {
            // The start node is included only if it is itself a T. Order runs from the node up to
            // the root.
            return from i in node.AncestorsAndSelf() where i is T select (IRepository)i;
        }

        /// <summary>
        /// Returns the child nodes for a given node, including nodes which derive from the specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the child nodes for</param>
        /// <returns>Returns the child nodes for a given node, including nodes which derive from 
        /// the specified type</returns>
        public static IEnumerable<IRepository> Elements<T>(this IRepository node)
        {
            return from i in node.Elements() where i is T select (IRepository)i;
        }

        /// <summary>
        /// Returns the child nodes for a given node, including the given node and nodes which derive from the 
        /// specified type
        /// </summary>
        /// <typeparam name="T">The type to filter</typeparam>
        /// <param name="node">The node to get the child nodes for</param>
        /// <returns>Returns the child nodes for a given node, including the given node and nodes which derive from 
        /// the specified type</returns>
        public static IEnumerable<IRepository> ElementsAndSelf<T>(this IRepository node)
        {
            // The given node is dropped as well when it is not a T.
            return from i in node.ElementsAndSelf() where i is T select (IRepository)i;
        }
        #endregion
    }
}
