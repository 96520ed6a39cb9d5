using System;
using System.Collections.Generic;

namespace Connecter.ViewModels
{
	/// <summary>
	/// Provides a collection of <em>XPath</em>-style extension methods to
	/// the <see cref="RepositoriesTreeNodeViewModelBase"/> type.
	/// </summary>
	public static class RepositoriesTreeNodeViewModelBaseEnumerableTreeExtensions
	{
		/// <summary>
		/// Yields the nodes that the function returns for each source node, in source order, with
		/// no filtering. It is lazy, so nothing is walked until the result is enumerated, and a
		/// node reached from two sources is yielded twice.
		/// </summary>
		private static IEnumerable<RepositoriesTreeNodeViewModelBase> DrillDown( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes, Func<RepositoriesTreeNodeViewModelBase, IEnumerable<RepositoriesTreeNodeViewModelBase>> function )
		{
			foreach ( RepositoriesTreeNodeViewModelBase node in nodes )
			{
				foreach ( RepositoriesTreeNodeViewModelBase child in function( node ) )
				{
					yield return child;
				}
			}
		}
		
		/// <summary>
		/// Like the private overload, but only nodes that are of type T are yielded. Since the
		/// return type is the base type, callers still need to cast to T themselves.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DrillDown<T>( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes, Func<RepositoriesTreeNodeViewModelBase, IEnumerable<RepositoriesTreeNodeViewModelBase>> function ) where T : RepositoriesTreeNodeViewModelBase
		{
			foreach ( RepositoriesTreeNodeViewModelBase node in nodes )
			{
				foreach ( RepositoriesTreeNodeViewModelBase child in function( node ) )
				{
					// The type test is applied to each returned node, not to the source node. So
					// Descendants<T> filters the descendants, whatever the summaries above say
					// about the source nodes.
					if ( child is T )
					{
						yield return (T)child;
					}
				}
			}
		}
		
		/// <summary>
		/// Enumerates the collection of node descendants of every node in
		/// the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Descendants( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes )
		{
			// Overlapping source nodes, such as a parent and its own child, produce duplicate
			// results, because nothing removes repeats.
			return nodes.DrillDown( i => i.Descendants() );
		}
		
		/// <summary>
		/// Enumerates the collection of node descendants belonging to the <see cref="RepositoriesTreeNodeViewModelBase"/> provided, in addition to every node in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DescendantsAndSelf( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes )
		{
			return nodes.DrillDown( i => i.DescendantsAndSelf() );
		}
		
		/// <summary>
		/// Enumerates the collection of node descendants of every node in
		/// the source document nodes in breadth-first order.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DescendantsAndSelfBreadthFirst( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes )
		{
			// The queue is seeded with every source node, so all of them are yielded first, before
			// any of their children. For example, sources A and B with child A1 give A, B, A1.
			var queue = new Queue<RepositoriesTreeNodeViewModelBase>( nodes );
			
			while ( queue.Count > 0 )
			{
				var node = queue.Dequeue();
				
				yield return node;
				
				// Only direct children are enqueued here, and a dequeued node is never revisited.
				// The walk therefore ends when every reachable node has been yielded once per path
				// to it.
				foreach ( var child in node.Elements() )
				{
					queue.Enqueue( child );
				}
			}
		}
		
		/// <summary>
		/// Enumerates the collection of node ancestors of every node in
		/// the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Ancestors( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes )
		{
			return nodes.DrillDown( i => i.Ancestors() );
		}
		
		/// <summary>
		/// Enumerates the collection of node ancestors belonging to the <see cref="RepositoriesTreeNodeViewModelBase"/> provided, in addition to every node in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> AncestorsAndSelf( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes )
		{
			return nodes.DrillDown( i => i.AncestorsAndSelf() );
		}
		
		/// <summary>
		/// Enumerates the collection of node elements of every node in the
		/// source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Elements( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes )
		{
			return nodes.DrillDown( i => i.Elements() );
		}
		
		/// <summary>
		/// Enumerates the collection of node elements belonging to the
		/// <see cref="RepositoriesTreeNodeViewModelBase"/> provided, in addition to every node in the source document
		/// nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsAndSelf( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes )
		{
			return nodes.DrillDown( i => i.ElementsAndSelf() );
		}
		
		/// <summary>
		/// Enumerates the collection of node descendants of every node of type
		/// <typeparamref name="T" /> in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Descendants<T>( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes ) where T : RepositoriesTreeNodeViewModelBase
		{
			// The filter applies to each node that Descendants returns, so the result holds only
			// descendants that are of type T.
			return nodes.DrillDown<T>( i => i.Descendants() );
		}
		
		/// <summary>
		/// Enumerates the collection of node descendants of type
		/// <typeparamref name="T"/> belonging to the <see cref="RepositoriesTreeNodeViewModelBase"/> provided, and in addition to
		/// every node of type <typeparamref name="T"/> in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> DescendantsAndSelf<T>( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes ) where T : RepositoriesTreeNodeViewModelBase
		{
			return nodes.DrillDown<T>( i => i.DescendantsAndSelf() );
		}
		
		/// <summary>
		/// Enumerates the collection of node ancestors of every node of type
		/// <typeparamref name="T" /> in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Ancestors<T>( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes ) where T : RepositoriesTreeNodeViewModelBase
		{
			return nodes.DrillDown<T>( i => i.Ancestors() );
		}
		
		/// <summary>
		/// Enumerates the collection of node ancestors of type
		/// <typeparamref name="T"/> belonging to the <see cref="RepositoriesTreeNodeViewModelBase"/> provided, and in addition to
		/// every node of type <typeparamref name="T"/> in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> AncestorsAndSelf<T>( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes ) where T : RepositoriesTreeNodeViewModelBase
		{
			return nodes.DrillDown<T>( i => i.AncestorsAndSelf() );
		}
		
		/// <summary>
		/// Enumerates the collection of node elements of every node of type
		/// <typeparamref name="T" /> in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> Elements<T>( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes ) where T : RepositoriesTreeNodeViewModelBase
		{
			return nodes.DrillDown<T>( i => i.Elements() );
		}
		
		/// <summary>
		/// Enumerates the collection of node elements of type
		/// <typeparamref name="T"/> belonging to the <see cref="RepositoriesTreeNodeViewModelBase"/> provided, and in addition to
		/// every node of type <typeparamref name="T"/> in the source document nodes.
		/// </summary>
		public static IEnumerable<RepositoriesTreeNodeViewModelBase> ElementsAndSelf<T>( this IEnumerable<RepositoriesTreeNodeViewModelBase> nodes ) where T : RepositoriesTreeNodeViewModelBase
		{
			return nodes.DrillDown<T>( i => i.ElementsAndSelf() );
		}
	}
}
