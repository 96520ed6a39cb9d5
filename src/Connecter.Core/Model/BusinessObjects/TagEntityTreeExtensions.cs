using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    // ReSharper disable once InconsistentNaming - ignore for xml doc
    /// <summary>
    /// Class TagEntityTreeExtensions.
    /// </summary>
    /// <remarks>These methods specially cater for Connecter where parents are not just parents, but provide named collection nodes</remarks>
    /// <remarks>Usage of select operations can be soaked up by 'all' operation and then filtered while iterating (LINQ)</remarks>
    public static class TagEntityTreeExtensions
    {
        #region Find all descendants of the specified type

        /// <summary>
        /// Each element below the node, ordered by a depth-first traversal.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> Descendants(this TagEntity node)
        {
            {
                // The stack is seeded from node.Children, so the node itself is never yielded. The
                // seed collection is reversed before it is pushed, which leaves its first child on
                // top; the first popped entry is therefore the first child of node, and every level
                // runs in index order.
                var stack = new Stack<TagEntity>(Enumerable.Reverse(node.Children));
                while (stack.Count > 0)
                {
                    // Yielding happens before the children are pushed, so every entry comes before
                    // its own descendants. The work is lazy: nothing is read until the caller
                    // enumerates, and the tree is walked again on each enumeration.
                    var item = stack.Pop();
                    yield return item;

                    // Children are read through ChildrenCount and GetChild here, while the
                    // breadth-first walk and the seed use the Children sequence. Both need to give
                    // the same order for the two traversals to agree.
                    int childCount = item.ChildrenCount;
                    // Children are pushed in reverse index order so that child 0 ends up on top of
                    // the stack and is popped first. Pushing them forward would still visit every
                    // node, but siblings would come out last to first.
                    for (int i = childCount - 1; i >= 0; i--)
                    {
                        stack.Push(item.GetChild(i));
                    }

                }
            }

        }

        /// <summary>
        /// Each element in the tree, ordered by a breadth-first traversal
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> DescendantsBreadthFirst(this TagEntity node)
        {
            // A queue gives level order. For a root with children A and B, where A has child C,
            // the output is A, B, C. The node itself is not included, and a leaf yields an empty
            // sequence.
            var stack = new Queue<TagEntity>(node.Children);
            while (stack.Count > 0)
            {
                var item = stack.Dequeue();
                yield return item;

                foreach (var anItem in item.Children)
                {
                    stack.Enqueue(anItem);
                }
            }
        }

        /// <summary>
        /// Each element below the node, ordered by a depth-first traversal,
        /// including the current node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> DescendantsAndSelf(this TagEntity node)
        {
            yield return node;
            foreach (var item in node.Descendants())
            {
                yield return item;
            }
        }

        /// <summary>
        /// Each element in the tree, ordered by a breadth-first traversal,
        /// including the current node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> DescendantsAndSelfBreadthFirst(this TagEntity node)
        {
            yield return node;
            foreach (var item in node.DescendantsBreadthFirst())
            {
                yield return item;
            }
        }
        #endregion

        #region Find all ancestors

        /// <summary>
        /// Returns every element in the tree, from bottom to top, page node to screen node
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> Ancestors(this TagEntity node)
        {
            {
                var item = node.Parent;
                // The walk stops at the first null Parent, so a root gives an empty sequence. The
                // order runs from the nearest parent upward, and a cycle in Parent links would
                // never end.
                while (item != null)
                {
                    yield return item;
                    item = item.Parent;
                }
            }
        }

        /// <summary>
        /// Returns every element in the tree, from bottom to top, page node to screen node,
        /// including the current node
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> AncestorsAndSelf(this TagEntity node)
        {
            yield return node;
            foreach (var item in node.Ancestors())
            {
                yield return item;
            }
        }
        #endregion

        #region Find all siblings

        /// <summary>
        /// Returns the children of the TagEntity
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        /// <remarks>The <see cref="TagEntity.Children"/> property already returns <see cref="IEnumerable{TagEntity}"/></remarks>
        public static IEnumerable<TagEntity> Elements(this TagEntity node)
        {
            // This hands back the Children sequence itself, not a copy.
            return node.Children;
        }

        /// <summary>
        /// Returns the current node followed by its children.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> ElementsAndSelf(this TagEntity node)
        {
            yield return node;
            foreach (var item in node.Elements())
            {
                yield return item;
            }
        }

        /// <summary>
        /// Returns every sibling node in the tree that lies before the current node.
        /// In the node hierarchy the siblings are parent as a 'pseudo' parent
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> ElementsBeforeSelf(this TagEntity node)
        {
            var parent = node.Parent;
            // A root has no siblings, so this returns an empty sequence instead of reading a null
            // parent.
            if (parent == null) yield break;

            var elements = parent.Elements();

            foreach (var item in elements)
            {
                // Matching uses Equals, so the cut happens at the first child equal to node. If no
                // child matches, every child of the parent is returned.
                if (item.Equals(node))
                {
                    break;
                }
                yield return item;
            }
        }

        /// <summary>
        /// Returns every sibling node in the tree that lies after the current node.
        /// In the node hierarchy the siblings are parent as a 'pseudo' parent
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> ElementsAfterSelf(this TagEntity node)
        {
            var parent = node.Parent;
            if (parent == null) yield break;

            var elements = parent.Elements();

            var isAfter = false;
            foreach (var item in elements)
            {
                // The flag is tested first, so once node has been passed, later entries are
                // returned even if they are equal to node. The first match itself is skipped. If
                // nothing matches, the result is empty.
                if (isAfter)
                {
                    yield return item;
                }
                else if (item.Equals(node))
                {
                    isAfter = true;
                }
            }
        }

        #endregion

        #region Generics

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> Descendants<T>(this TagEntity node)
        {
            // The filter tests the runtime type against T. Cast<TagEntity> keeps the element type
            // as TagEntity, so callers still need to cast each result to T. When T has no relation
            // to TagEntity, the result is always empty.
            return node.Descendants().Where(i => i is T).Cast<TagEntity>();
        }

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> ElementsBeforeSelf<T>(this TagEntity node)
        {
            return node.ElementsBeforeSelf().Where(i => i is T).Cast<TagEntity>();
        }

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> ElementsAfterSelf<T>(this TagEntity node)
        {
            return node.ElementsAfterSelf().Where(i => i is T).Cast<TagEntity>();
        }

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> DescendantsAndSelf<T>(this TagEntity node)
        {
            return node.DescendantsAndSelf().Where(i => i is T).Cast<TagEntity>();
        }

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> Ancestors<T>(this TagEntity node)
        {
            return node.Ancestors().Where(i => i is T).Cast<TagEntity>();
        }

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> AncestorsAndSelf<T>(this TagEntity node)
        {
            // The node itself is also filtered, so it appears first only when it is a T.
            return node.AncestorsAndSelf().Where(i => i is T).Cast<TagEntity>();
        }

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> Elements<T>(this TagEntity node)
        {
            return node.Elements().Where(i => i is T).Cast<TagEntity>();
        }

        /// <summary>
        /// Generics return IEnumerable&lt;TagEntity&gt;
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="node"></param>
        /// <returns>IEnumerable&lt;TagEntity&gt;.</returns>
        public static IEnumerable<TagEntity> ElementsAndSelf<T>(this TagEntity node)
        {
            // Self is listed first and then the direct children. Only entries that are a T are
            // kept.
            return node.ElementsAndSelf().Where(i => i is T).Cast<TagEntity>();
        }

        #endregion
    }
}
