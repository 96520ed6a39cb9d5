using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Tag enumerable tree traversal extensions.
    /// </summary>
    public static class ITagEnumerableTreeExtensions
    {
        /// <summary>
        /// Drills down to the nodes that are reachable through the given function.
        /// </summary>
        /// <param name="nodes">Nodes.</param>
        /// <param name="function">Function.</param>
        static IEnumerable<ITag> DrillDown ( this IEnumerable<ITag> nodes, Func<ITag, IEnumerable<ITag>> function )
        {
            // Each node's sequence from the function is read lazily and fully before the next node
            // is visited, so output is grouped per source node in source order. Nodes reachable
            // from two sources are yielded once for each.
            foreach ( var node in nodes )
            {
                // A null result from the function throws here, during enumeration rather than when
                // the method is called.
                foreach ( var n in function( node ) )
                {
                    yield return n;
                }
            }
        }

        /// <summary>
        /// Drills down to the nodes that are reachable through the given function.
        /// </summary>
        /// <param name="nodes">Nodes.</param>
        /// <param name="function">Function.</param>
        public static IEnumerable<ITag> DrillDown<T> ( this IEnumerable<ITag> nodes, Func<ITag, IEnumerable<ITag>> function )
            where T : ITag
        {
            // Same grouping as the untyped overload, except results that are not a T are skipped.
            foreach ( var node in nodes )
            {
                foreach ( var n in function( node ) )
                {
                    // Only the results are filtered. A source node that is not a T still has its
                    // results drilled into, and a null result never passes this check.
                    if ( n is T )
                    {
                        yield return n;
                    }
                }
            }
        }

        #region Depth - First traversal methods - no type cast

        /// <summary>
        /// Returns a collection of the descendant nodes of every node in the source collection.
        /// </summary>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> Descendants ( this IEnumerable<ITag> nodes )
        {
            // The per-node Descendants call takes no arguments, so this does not recurse into this
            // collection overload. Descendants of overlapping subtrees appear more than once.
            return nodes.DrillDown( ( i ) => i.Descendants() );
        }

        /// <summary>
        /// Returns a collection containing every node in the source collection, and the descendant
        /// nodes of every node in the source collection.
        /// </summary>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> DescendantsAndSelf ( this IEnumerable<ITag> nodes )
        {
            return nodes.DrillDown( ( i ) => i.DescendantsAndSelf() );
        }

        #endregion

        #region Breadth - First traversal methods

        /// <summary>
        /// Traverses, in breadth-first order, all the nodes reachable from the given collection of initial nodes.
        /// </summary>
        /// <param name="nodes">The nodes to start with.</param>
        /// <returns>A sequence of the initial nodes and every node reachable from them.</returns>
        public static IEnumerable<ITag> DescendantsAndSelfBreadthFirst ( this IEnumerable<ITag> nodes )
        {
            // The queue is seeded with every start node, so all of them are yielded before any
            // child. With roots A and B, where A has child C, the order is A, B, C.
            var queue = new Queue<ITag>( nodes );

            // There is no visited set. A node reachable from two start nodes is yielded twice, and
            // a cycle in Elements would never end.
            while ( queue.Count > 0 )
            {
                var node = queue.Dequeue();

                yield return node;

                // Children are enqueued only after the parent is yielded, so a consumer that stops
                // early never asks the parent for its children.
                foreach ( var child in node.Elements() )
                {
                    queue.Enqueue( child );
                }
            }
        }

        #endregion

        #region Depth - First traversal methods

        /// <summary>
        /// Returns a collection of the ancestor nodes of every node in the source collection.
        /// </summary>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> Ancestors ( this IEnumerable<ITag> nodes )
        {
            // Ancestors shared by several source nodes are yielded once for each node that has
            // them.
            return nodes.DrillDown( ( i ) => i.Ancestors() );
        }

        /// <summary>
        /// Returns a collection containing every node in the source collection, and the ancestor
        /// nodes of every node in the source collection.
        /// </summary>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> AncestorsAndSelf ( this IEnumerable<ITag> nodes )
        {
            return nodes.DrillDown( ( i ) => i.AncestorsAndSelf() );
        }

        /// <summary>
        /// Returns a collection of the child nodes of every node in the source collection.
        /// </summary>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> Elements ( this IEnumerable<ITag> nodes )
        {
            // Only direct children are returned. DescendantsAndSelfBreadthFirst is the
            // breadth-first way to go deeper.
            return nodes.DrillDown( ( i ) => i.Elements() );
        }

        /// <summary>
        /// Returns a collection containing every node in the source collection, and the child
        /// nodes of every node in the source collection.
        /// </summary>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> ElementsAndSelf ( this IEnumerable<ITag> nodes )
        {
            return nodes.DrillDown( ( i ) => i.ElementsAndSelf() );
        }

        #endregion

        #region Type specific Overrides

        #region Without Parent overrides

        /// <summary>
        /// Returns a collection of the descendant nodes of every node in the source collection.
        /// </summary>
        /// <typeparam name="T">The type of the objects to select from.</typeparam>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> Descendants<T> ( this IEnumerable<ITag> nodes )
            where T : ITag
        {
            // The filter applies to the descendants only. The return type stays ITag, so callers
            // still have to cast to T.
            return nodes.DrillDown<T>( ( i ) => i.Descendants() );
        }

        /// <summary>
        /// Returns a collection containing every node in the source collection, and the descendant
        /// nodes of every node in the source collection.
        /// </summary>
        /// <typeparam name="T">The type of the objects to select from.</typeparam>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> DescendantsAndSelf<T> ( this IEnumerable<ITag> nodes )
            where T : ITag
        {
            // A source node that is not a T is left out even though it is the "self" part.
            return nodes.DrillDown<T>( ( i ) => i.DescendantsAndSelf() );
        }

        /// <summary>
        /// Returns a collection of the ancestor nodes of every node in the source collection.
        /// </summary>
        /// <typeparam name="T">The type of the objects to select from.</typeparam>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> Ancestors<T> ( this IEnumerable<ITag> nodes )
            where T : ITag
        {
            return nodes.DrillDown<T>( ( i ) => i.Ancestors() );
        }

        /// <summary>
        /// Returns a collection containing every node in the source collection, and the ancestor
        /// nodes of every node in the source collection.
        /// </summary>
        /// <typeparam name="T">The type of the objects to select from.</typeparam>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> AncestorsAndSelf<T> ( this IEnumerable<ITag> nodes )
            where T : ITag
        {
            return nodes.DrillDown<T>( ( i ) => i.AncestorsAndSelf() );
        }

        /// <summary>
        /// Returns a collection of the child nodes of every node in the source collection.
        /// </summary>
        /// <typeparam name="T">The type of the objects to select from.</typeparam>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> Elements<T> ( this IEnumerable<ITag> nodes )
            where T : ITag
        {
            return nodes.DrillDown<T>( ( i ) => i.Elements() );
        }

        /// <summary>
        /// Returns a collection containing every node in the source collection, and the child
        /// nodes of every node in the source collection.
        /// </summary>
        /// <typeparam name="T">The type of the objects to select from.</typeparam>
        /// <param name="nodes">The nodes to select from.</param>
        public static IEnumerable<ITag> ElementsAndSelf<T> ( this IEnumerable<ITag> nodes )
            where T : ITag
        {
            return nodes.DrillDown<T>( ( i ) => i.ElementsAndSelf() );
        }

        #endregion

        #endregion
    }
}
