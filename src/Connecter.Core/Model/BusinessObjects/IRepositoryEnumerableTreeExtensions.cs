/*
 * Lifts single-node tree axes such as Descendants, Ancestors and Elements to a sequence of
 * repositories, concatenating each node's result in input order. The generic overloads also filter
 * by type, and a separate breadth-first walk visits the given nodes and everything below them
 * level by level. Every method is lazy: nothing is walked until the result is enumerated, and
 * enumerating it again walks the tree again. Results are not deduplicated, so with input nodes A
 * and B where B is a child of A, Descendants yields B's subtree twice.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
    public static class IRepositoryEnumerableTreeExtensions
    {
        /// <summary>
        /// Flattens function(node) for each node in turn; for nodes {X, Y} the output is all of X's
        /// results followed by all of Y's.
        /// </summary>
        private static IEnumerable<IRepository> DrillDown(
            this IEnumerable<IRepository> nodes,
            Func<IRepository, IEnumerable<IRepository>> function)
        {
            foreach (var node in nodes)
            {
                foreach (var child in function(node))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Same flattening as the private overload, but keeps only children of type T; the result
        /// is still typed as IRepository, so callers need their own cast to use T's members.
        /// </summary>
        public static IEnumerable<IRepository> DrillDown<T>(
            this IEnumerable<IRepository> nodes,
            Func<IRepository, IEnumerable<IRepository>> function)
            where T : IRepository
        {
            // ReSharper disable PossibleMultipleEnumeration
            foreach (var node in nodes)
            {
                foreach (var child in function(node))
                {
                    // The type test is false for null, so null entries from function are dropped
                    // here, while the untyped overload passes them through.
                    if (child is T)
                    {
                        yield return (T)child;
                    }
                }
            }
            // ReSharper restore PossibleMultipleEnumeration
        }

        /// <summary>
        /// The lambda calls the single-node method on each repository, not this overload, which
        /// takes a sequence.
        /// </summary>
        public static IEnumerable<IRepository> Descendants(this IEnumerable<IRepository> nodes)
        {
            return nodes.DrillDown(i => i.Descendants());
        }

        public static IEnumerable<IRepository> DescendantsAndSelf(this IEnumerable<IRepository> nodes)
        {
            return nodes.DrillDown(i => i.DescendantsAndSelf());
        }

        public static IEnumerable<IRepository> DescendantsAndSelfBreadthFirst(this IEnumerable<IRepository> nodes)
        {
            // Every input node is queued first, so all starting nodes come out before any child;
            // for roots R1 and R2, where R1 has child C with grandchild G, the order is R1, R2, C,
            // G.
            var queue = new Queue<IRepository>(nodes);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                // The node is yielded before its children are queued, so a consumer that stops
                // early never reads Elements of later nodes.
                yield return node;

                foreach (var innerNode in node.Elements())
                {
                    queue.Enqueue(innerNode);
                }
            }
        }

        public static IEnumerable<IRepository> Ancestors(this IEnumerable<IRepository> nodes)
        {
            return nodes.DrillDown(i => i.Ancestors());
        }

        public static IEnumerable<IRepository> AncestorsAndSelf(this IEnumerable<IRepository> nodes)
        {
            return nodes.DrillDown(i => i.AncestorsAndSelf());
        }

        public static IEnumerable<IRepository> Elements(this IEnumerable<IRepository> nodes)
        {
            return nodes.DrillDown(i => i.Elements());
        }

        public static IEnumerable<IRepository> ElementsAndSelf(this IEnumerable<IRepository> nodes)
        {
            return nodes.DrillDown(i => i.ElementsAndSelf());
        }

        public static IEnumerable<IRepository> Descendants<T>(this IEnumerable<IRepository> nodes)
            where T : IRepository
        {
            return nodes.DrillDown<T>(i => i.Descendants());
        }

        public static IEnumerable<IRepository> DescendantsAndSelf<T>(this IEnumerable<IRepository> nodes)
            where T : IRepository
        {
            return nodes.DrillDown<T>(i => i.DescendantsAndSelf());
        }

        public static IEnumerable<IRepository> Ancestors<T>(this IEnumerable<IRepository> nodes)
            where T : IRepository
        {
            return nodes.DrillDown<T>(i => i.Ancestors());
        }

        public static IEnumerable<IRepository> AncestorsAndSelf<T>(this IEnumerable<IRepository> nodes)
            where T : IRepository
        {
            return nodes.DrillDown<T>(i => i.AncestorsAndSelf());
        }

        public static IEnumerable<IRepository> Elements<T>(this IEnumerable<IRepository> nodes)
            where T : IRepository
        {
            return nodes.DrillDown<T>(i => i.Elements());
        }

        public static IEnumerable<IRepository> ElementsAndSelf<T>(this IEnumerable<IRepository> nodes)
            where T : IRepository
        {
            return nodes.DrillDown<T>(i => i.ElementsAndSelf());
        }
    }
}
