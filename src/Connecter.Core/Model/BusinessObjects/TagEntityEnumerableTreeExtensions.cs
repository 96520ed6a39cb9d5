/*
 * Extension methods that walk sequences of tags: most apply the per-tag method of the same name
 * (Descendants, Ancestors, Elements and their AndSelf forms) to each input tag and join the
 * results in input order. The generic forms keep only results of type T. All results are produced
 * lazily, so nothing is walked until the sequence is enumerated, and the walk runs again on each
 * enumeration.
 */
using System;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
    public static class TagEntityEnumerableTreeExtensions
    {
        /// <summary>
        /// Flattens the per-node sequences. The function is called for a node only when enumeration
        /// reaches it, and an empty input yields nothing.
        /// </summary>
        static IEnumerable<TagEntity> DrillDown(this IEnumerable<TagEntity> nodes, Func<TagEntity, IEnumerable<TagEntity>> function)
        {
            foreach (var node in nodes)
            {
                foreach (var branch in function(node))
                {
                    yield return branch;
                }
            }
        }

        /// <summary>
        /// Same flattening as the private overload, but each result is tested with a type pattern
        /// and only those that are T are yielded. They are still typed as TagEntity.
        /// </summary>
        public static IEnumerable<TagEntity> DrillDown<T>(this IEnumerable<TagEntity> nodes, Func<TagEntity, IEnumerable<TagEntity>> function) where T : TagEntity
        {
            foreach (var node in nodes)
            {
                foreach (var branch in function(node))
                {
                    if ( branch is T t )
                    {
                        yield return t;
                    }
                }
            }
        }

        public static IEnumerable<TagEntity> Descendants(this IEnumerable<TagEntity> nodes)
        {
            return nodes.DrillDown(i => i.Descendants());
        }

        public static IEnumerable<TagEntity> DescendantsAndSelf(this IEnumerable<TagEntity> nodes)
        {
            return nodes.DrillDown(i => i.DescendantsAndSelf());
        }

        /// <summary>
        /// Level-order walk: the queue starts with every input node in order, and each node is
        /// yielded before its Elements are queued. With inputs A and B, where A's Elements are A1
        /// and A2 and B has none, the order is A, B, A1, A2. A node given twice in the input is
        /// yielded twice.
        /// </summary>
        public static IEnumerable<TagEntity> DescendantsAndSelfBreadthFirst(this IEnumerable<TagEntity> nodes)
        {
            var queue = new Queue<TagEntity>(nodes);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                yield return node;
                foreach (var child in node.Elements())
                {
                    queue.Enqueue(child);
                }
            }
        }
        
        public static IEnumerable<TagEntity> Ancestors(this IEnumerable<TagEntity> nodes)
        {
            return nodes.DrillDown(i => i.Ancestors());
        }

        public static IEnumerable<TagEntity> AncestorsAndSelf(this IEnumerable<TagEntity> nodes)
        {
            return nodes.DrillDown(i => i.AncestorsAndSelf());
        }

        public static IEnumerable<TagEntity> Elements(this IEnumerable<TagEntity> nodes)
        {
            return nodes.DrillDown(i => i.Elements());
        }

        public static IEnumerable<TagEntity> ElementsAndSelf(this IEnumerable<TagEntity> nodes)
        {
            return nodes.DrillDown(i => i.ElementsAndSelf());
        }

        /// <summary>
        /// Because the type pattern fails on null, null results are dropped even when T is
        /// TagEntity itself.
        /// </summary>
        public static IEnumerable<TagEntity> Descendants<T>( this IEnumerable<TagEntity> nodes ) where T : TagEntity
        {
            return nodes.DrillDown<T>(i => i.Descendants( ));
        }

        public static IEnumerable<TagEntity> DescendantsAndSelf<T>( this IEnumerable<TagEntity> nodes ) where T : TagEntity
        {
            return nodes.DrillDown<T>(i => i.DescendantsAndSelf( ));
        }

        public static IEnumerable<TagEntity> Ancestors<T>( this IEnumerable<TagEntity> nodes ) where T : TagEntity
        {
            return nodes.DrillDown<T>(i => i.Ancestors( ));
        }

        public static IEnumerable<TagEntity> AncestorsAndSelf<T>( this IEnumerable<TagEntity> nodes ) where T : TagEntity
        {
            return nodes.DrillDown<T>(i => i.AncestorsAndSelf( ));
        }

        public static IEnumerable<TagEntity> Elements<T>( this IEnumerable<TagEntity> nodes ) where T : TagEntity
        {
            return nodes.DrillDown<T>(i => i.Elements( ));
        }

        public static IEnumerable<TagEntity> ElementsAndSelf<T>( this IEnumerable<TagEntity> nodes ) where T : TagEntity
        {
            return nodes.DrillDown<T>(i => i.ElementsAndSelf( ));
        }
    }
}
