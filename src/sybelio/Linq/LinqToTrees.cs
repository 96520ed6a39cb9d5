using System;
using System.Collections.Generic;
using System.Linq;
using sybelio.Collections;

namespace sybelio.Linq
{
    /// <summary>
    /// Class encapsulates extensible methods that allows traversing a
    /// hierarchical tree structure using LINQ queries.
    /// </summary>
	public static class LinqToTrees
	{
        /// <summary>
        /// Descendant axis functions
        /// </summary>
        #region Descendants

        /// <summary>
        /// Returns a collection of all descendants of the current node in
        /// a pre-order traversal (outer nodes first).
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">Type of node collection</typeparam>
        /// <param name="node">Node to retrieve descendants for</param>
        /// <returns>IEnumerable collection of child nodes</returns>
        public static IEnumerable<ITreeNode<T>> Descendants<T>(this ITreeNode<T> node)
        {
            // Children are pushed in reverse so the first child sits on top of the stack and is
            // popped first; that keeps the output in pre-order, left to right. Without
            // Enumerable.Reverse the first level would come out right to left while deeper levels
            // stay left to right.
            Stack<ITreeNode<T>> items = new Stack<ITreeNode<T>>(Enumerable.Reverse(node.Children));
            while (items.Count > 0)
            {
                // The stack holds every pending sibling, so a deep or wide tree needs no recursion
                // and cannot overflow the call stack. It stays in memory until the walk moves past
                // those nodes.
                var cur = items.Pop();
                // Because this is an iterator, each node is yielded before its children are read.
                // A caller that changes a node's children during the loop changes what is visited
                // next, while siblings already on the stack are not affected.
                yield return cur;
                // The loop runs from the last index down to zero for the same reason as the
                // initial Reverse. For children A, B, C, C is pushed first and A last, so A is
                // popped next and its whole subtree is yielded before B.
                for (int i = cur.ChildrenCount - 1; i >= 0; i--)
                    items.Push(cur.GetChild(i));
            }
        }

        /// <summary>
        /// Returns a collection of all descendants of the current node in
        /// a pre-order traversal (outer nodes first).
        /// 
        /// Note this collection is not of type Node or INode, but of the
        /// type of node objects that are children of the node instance.
        /// In other words the enumerator's values are of the value specified
        /// in the adapter IEnumerator.
        /// 
        /// This method is useful where you work with user objects. In cases
        /// where you work with Node or INode objects use the INode.Descendants 
        /// or Node.Descendants methods directly.
        /// </summary>
        /// <typeparam name="T">The type of user object stored in the tree</typeparam>
        /// <param name="adapter">An ITreeAdapter that lets the Descendants function 
        /// retrieve or set child nodes from a user object</param>
        /// <param name="node">The parent node to retrieve descendant nodes for</param>
        /// <returns>A collection of descendant nodes in pre-order traversal</returns>
        public static IEnumerable<T> Descendants<T>(this ITreeAdapter<T> adapter, T node)
        {
            // This is the adapter version of the same pre-order walk. The adapter's Children
            // result is reversed so that the first child is popped first. The node passed in is
            // never yielded, only its descendants.
            Stack<T> items = new Stack<T>(Enumerable.Reverse(adapter.Children(node)));
            while (items.Count > 0)
            {
                // If the adapter reports a node as its own descendant, the stack never empties and
                // the walk does not end. The tree must have no cycles.
                T cur = items.Pop();
                yield return cur;
                // The adapter must report ChildrenCount and GetChild consistently with Children.
                // The walk uses the count and index here but the Children sequence at the top, so
                // a mismatch would give different children below the first level.
                for (int i = adapter.ChildrenCount(cur) - 1; i >= 0; i--)
                    items.Push(adapter.GetChild(cur, i));
            }
        }

        /// <summary>
        /// Breadth first descendant enumeration.
        /// </summary>
        /// <example>
        /// IEnumerable<ITreeNode<object>> descendants = tree.DescendantsBreadthFirst();
        /// foreach (ITreeNode<object> descendant in descendants)
        /// {
        ///     Console.WriteLine(descendant);
        /// }       
        /// </example>
        public static IEnumerable<ITreeNode<T>> DescendantsBreadthFirst<T>(this ITreeNode<T> node)
        {
            // A queue gives level order: all children of the start node come out, then all
            // grandchildren, and so on. The start node itself is not yielded.
            Queue<ITreeNode<T>> childrenLeftToSearch = new Queue<ITreeNode<T>>(node.Children);
            ITreeNode<T> cur;
            while (childrenLeftToSearch.Count > 0)
            {
                cur = childrenLeftToSearch.Dequeue();
                yield return cur;
                // Children are appended behind every node already waiting, so a node's children
                // come out only after the rest of its level. A cycle in the tree makes this loop
                // endless.
                foreach (ITreeNode<T> child in cur.Children)
                {
                    childrenLeftToSearch.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Breadth first descendant enumeration using IAdapter interface.
        /// </summary>
        public static IEnumerable<T> DescendantsBreadthFirst<T>(this ITreeAdapter<T> adapter, T node)
        {
            // Unlike the depth-first adapter walk, the breadth-first adapter walk uses only
            // adapter.Children and never uses ChildrenCount or GetChild.
            Queue<T> childrenLeftToSearch = new Queue<T>(adapter.Children(node));
            T cur;
            while (childrenLeftToSearch.Count > 0)
            {
                cur = childrenLeftToSearch.Dequeue();
                yield return cur;
                // The adapter is asked for Children once per visited node, so any cost in
                // producing that sequence is paid for every node in the tree.
                foreach (T child in adapter.Children(cur))
                {
                    childrenLeftToSearch.Enqueue(child);
                }
            }
        }
        #endregion

        #region DescendantsAndSelf
        /// <summary>
        /// Returns a Descendants collection of the current node in pre-order
        /// but prefixes the collection with itself.
        /// This function is convenient for functions
        /// that require recursion and work on the base node also
        /// (like a recursive node disabling or setting a property).
        /// </summary>
        /// <typeparam name="T">Type of Node collection</typeparam>
        /// <param name="node">The parent node to retrieve node from</param>
        /// <returns>Collection of nodes including node this function was called against in pre-order</returns>
        public static IEnumerable<ITreeNode<T>> DescendantsAndSelf<T>(this ITreeNode<T> node)
        {
            // The starting node is yielded before anything else, even if it has no children, so
            // the result is never empty.
            yield return node;
            foreach (ITreeNode<T> child in node.Descendants())
                yield return child;
        }

        /// <summary>
        /// Returns a Descendants collection of the current node in pre-order
        /// but prefixes the collection with itself.
        /// This function is convenient for functions
        /// that require recursion and work on the base node also
        /// (like a recursive node disabling or setting a property).
        /// </summary>
        /// <typeparam name="T">The type of user object stored in the tree</typeparam>
        /// <param name="adapter">An ITreeAdapter that lets the Descendants function 
        /// retrieve or set child nodes from a user object</param>
        /// <param name="node">The parent node to retrieve descendant nodes for</param>
        /// <returns>A collection of descendant nodes in pre-order traversal</returns>
        public static IEnumerable<T> DescendantsAndSelf<T>(this ITreeAdapter<T> adapter, T node)
        {
            // The node is yielded as given, without passing through the adapter first, so it
            // appears even when the adapter reports no children for it.
            yield return node;
            foreach (T child in adapter.Descendants(node))
                yield return child;
        }

        /// <summary>
        /// Breadth first descendants including self
        /// </summary>
        public static IEnumerable<ITreeNode<T>> DescendantsAndSelfBreadthFirst<T>(this ITreeNode<T> node)
        {
            // The node comes first, followed by level one, then level two. This is the same order
            // a queue seeded with the node itself would produce.
            yield return node;
            foreach (ITreeNode<T> child in node.DescendantsBreadthFirst())
                yield return child;
        }
        /// <summary>
        /// Breadth first descendants including self
        /// </summary>
        public static IEnumerable<T> DescendantsAndSelfBreadthFirst<T>(this ITreeAdapter<T> adapter, T node)
        {
            // The adapter version puts self first in the same way before the breadth-first
            // descendants.
            yield return node;
            foreach (T child in adapter.DescendantsBreadthFirst(node))
                yield return child;
        }
        #endregion

        #region Ancestors
        /// <summary>
        /// Function returns a collection of all parent nodes for the 
        /// current node including Parents and Parent.Parents.
        /// 
        /// Requires LINQ for support of IEnumerator interface and yield            
        /// </summary>
        /// <typeparam name="T">Node type of the node collection</typeparam>
        /// <param name="node">Node to retrieve parents for</param>
        /// <returns>IEnumerable collection of INode objects</returns>
        public static IEnumerable<ITreeNode<T>> Ancestors<T>(this ITreeNode<T> node)
        {
            // The walk begins at the parent, so the node itself is never included. A root node
            // returns an empty sequence.
            ITreeNode<T> parent = node.Parent;
            // A null Parent marks the root and ends the walk. A chain of parents that loops back
            // on itself never reaches null, so the walk would not end.
            while (parent != null)
            {
                yield return parent;
                parent = parent.Parent;
            }
        }

        /// <summary>
        /// Returns a collection of all parent nodes for the current node
        /// including Parent and Parent.Parents. Makes extensive use of 
        /// yield and thus requires LINQ to work.
        /// 
        /// Note this collection is not of type Node or INode, but of the
        /// type of node objects that are parents of the node instance.
        /// In other words the enumerator's values are of the value specified
        /// in the adapter IEnumerator.
        /// 
        /// This method is useful where you work with user objects. In cases
        /// where you work with Node or INode objects use the INode.Ancestors 
        /// or Node.Ancestors methods directly.        
        /// </summary>
        /// <typeparam name="T">The type of user object stored in the tree</typeparam>
        /// <param name="adapter">An ITreeAdapter that lets the Ancestors function 
        /// retrieve or set child nodes from a user object</param>
        /// <param name="node">The user node to retrieve parent for</param>
        /// <returns>IEnumerable collection of user objects</returns>
        public static IEnumerable<T> Ancestors<T>(this ITreeAdapter<T> adapter, T node)
        {
            // The adapter version ends when adapter.Parent returns null. For a value-type T that
            // comparison is never true, so the walk only ends for reference types or when the
            // adapter stops it some other way.
            T parent = adapter.Parent(node);
            while (parent != null)
            {
                yield return parent;
                parent = adapter.Parent(parent);
            }
        }

        /// <summary>
        /// Returns a collection of all parent nodes for the current node
        /// including Parents and Parent.Parents in pre-order, but prefixes 
        /// the collection with itself.
        /// This function is convenient for functions that require recursion 
        /// and work on the base node also (like a recursive node disabling or 
        /// setting a property).
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">Type of Node collection</typeparam>
        /// <param name="node">The parent node to retrieve node from</param>
        /// <returns>Collection of nodes including node this function was called against in pre-order</returns>
        public static IEnumerable<ITreeNode<T>> AncestorsAndSelf<T>(this ITreeNode<T> node)
        {
            // Self comes first, then parent, then grandparent up to the root, so the last item is
            // always the root.
            yield return node;
            foreach (ITreeNode<T> ancestors in node.Ancestors())
                yield return ancestors;
        }

        /// <summary>
        /// Returns a collection of all parent nodes for the current node
        /// including Parent and Parent.Parents in pre-order, but prefixes 
        /// the collection with itself. This function is convenient for 
        /// functions that require recursion and work on the base node also
        /// (like a recursive node disabling or setting a property).
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// 
        /// Note this collection is not of type Node or INode, but of the
        /// type of node objects that are parents of the node instance.
        /// In other words the enumerator's values are of the value specified
        /// in the adapter IEnumerator.
        /// 
        /// This method is useful where you work with user objects. In cases
        /// where you work with Node or INode objects use the 
        /// INode.AncestorsAndSelf or Node.AncestorsAndSelf methods directly.
        /// </summary>
        /// <typeparam name="T">The type of user object stored in the tree</typeparam>
        /// <param name="adapter">An ITreeAdapter that lets the Ancestors function 
        /// retrieve or set child nodes from a user object</param>
        /// <param name="node">The user node to retrieve parent for</param>
        /// <returns>IEnumerable collection of user objects</returns>
        public static IEnumerable<T> AncestorsAndSelf<T>(this ITreeAdapter<T> adapter, T node)
        {
            yield return node;
            foreach (T ancestor in adapter.Ancestors(node))
                yield return ancestor;
        }
        #endregion

        #region Children/Elements
        /// <summary>
        /// Returns an enumerable collection of child nodes of this node
        /// as INode objects. This function actually just returns the Children
        /// collection of the INode list, but provides for a standard called 
        /// interface.
        /// 
        /// Note this collection is not of type Node or INode, but of the
        /// type of node objects that are parents of the node instance.
        /// In other words the enumerator's values are of the value specified
        /// in the adapter IEnumerator.
        /// 
        /// This method is useful where you work with user objects. In cases
        /// where you work with Node or INode objects use the INode.Children
        /// or INode.Elements methods directly.      
        /// </summary>
        public static IEnumerable<ITreeNode<T>> Elements<T>(this ITreeNode<T> node)
        {
            // This returns the node's own Children sequence rather than a copy, so changes to that
            // collection show up in any enumeration still in progress.
            return node.Children;
        }

        /// <summary>
        /// Returns an enumerable collection of child nodes of this node
        /// as INode objects. This function actually just returns the Children
        /// collection of the INode list, but provides for a standard called 
        /// interface.
        /// 
        /// Note this collection is not of type Node or INode, but of the
        /// type of node objects that are parents of the node instance.
        /// In other words the enumerator's values are of the value specified
        /// in the adapter IEnumerator.
        /// 
        /// This method is useful where you work with user objects. In cases
        /// where you work with Node or INode objects use the INode.Children
        /// or INode.Elements methods directly.   
        /// </summary>
        public static IEnumerable<T> Elements<T>(this ITreeAdapter<T> adapter, T node)
        {
            return adapter.Children(node);
        }

        /// <summary>
        /// Returns the self node instance as the first result in the
        /// collection and then appends the direct children of the node.
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">Type of Node collection</typeparam>
        /// <param name="node">The parent node to retrieve node from</param>
        /// <returns>IEnumerable collection of child INode objects</returns>
        public static IEnumerable<ITreeNode<T>> ElementsAndSelf<T>(this ITreeNode<T> node)
        {
            yield return node;
            foreach (ITreeNode<T> child in node.Elements())
                yield return child;
        }

        /// <summary>
        /// Returns the self node instance as the first result in the
        /// collection and then appends the direct children of the node.
        /// 
        /// Note this collection is not of type Node or INode, but of the
        /// type of node objects that are parents of the node instance.
        /// In other words the enumerator's values are of the value specified
        /// in the adapter IEnumerator.
        /// 
        /// This method is useful where you work with user objects. In cases
        /// where you work with Node or INode objects use the 
        /// INode.ElementsAndSelf or Node.ElementsAndSelf methods directly.    
        /// </summary>
        /// <typeparam name="T">The type of user object stored in the tree</typeparam>
        /// <param name="adapter">An ITreeAdapter that lets the Ancestors function 
        /// retrieve or set child nodes from a user object</param>
        /// <param name="node">The user node to retrieve parent for</param>
        /// <returns>IEnumerable collection of user objects</returns>
        public static IEnumerable<T> ElementsAndSelf<T>(this ITreeAdapter<T> adapter, T node)
        {
            yield return node;
            foreach (T child in adapter.Elements(node))
                yield return child;
        }
        #endregion

        #region ElementsBeforeSelf/ElementsAfterSelf
        
        /// <summary>
        /// Returns all sibling elements before the current node.
        /// </summary>
        /// <typeparam name="T">Any type for which a TreeAdapter can return implement</typeparam>
        /// <param name="node">Node to retrieve siblings for</param>
        /// <returns>A collection of INode objects</returns>
        public static IEnumerable<ITreeNode<T>> ElementsBeforeSelf<T>(this ITreeNode<T> node)
        {
            ITreeNode<T> parent = node.Parent;
            // A root node has no siblings, so the result is empty rather than an error.
            if (parent != null)
            {
                // If the node is not found among its parent's children, every child is returned.
                foreach (ITreeNode<T> element in parent.Elements())
                {
                    // Matching uses Equals rather than reference identity. If an earlier sibling
                    // compares equal to the node, the walk stops at that sibling and returns fewer
                    // nodes than expected.
                    if (element.Equals(node)) break;
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Returns all sibling elements before the current node.
        /// </summary>
        /// <typeparam name="T">Type of user object</typeparam>
        /// <param name="adapter">surface for your user object to implement to provide data</param>
        /// <param name="node">Node to retrieve siblings for</param>
        /// <returns>A collection of user objects</returns>
        public static IEnumerable<T> ElementsBeforeSelf<T>(this ITreeAdapter<T> adapter, T node)
        {
            T parent = adapter.Parent(node);
            if (parent != null)
            {
                foreach (T element in adapter.Elements(parent))
                {
                    // element.Equals throws a NullReferenceException when the adapter yields a
                    // null child.
                    if (element.Equals(node)) break;
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Returns all siblings elements after the current node.
        /// </summary>
        /// <typeparam name="T">Any type that implements an ITreeAdapter</typeparam>
        /// <param name="node">Node to retrieve sibling nodes for</param>
        /// <returns>:A collection of INode objects</returns>
        public static IEnumerable<ITreeNode<T>> ElementsAfterSelf<T>(this ITreeNode<T> node)
        {
            ITreeNode<T> parent = node.Parent;
            if (parent != null)
            {
                bool found = false;
                foreach (ITreeNode<T> element in parent.Elements())
                {
                    // The order of these two checks keeps the node itself out of the result. The
                    // found flag is set only after the yield check for that same element, so
                    // output starts with the next sibling.
                    if (found) yield return element;
                    // The flag is never reset. If an earlier sibling compares equal to the node,
                    // output starts after that earlier match.
                    if (element.Equals(node))
                        found = true;
                }
            }
        }

        /// <summary>
        /// Returns all siblings elements after the current node.
        /// </summary>
        /// <typeparam name="T">Type of user object to act on</typeparam>
        /// <param name="adapter">The adapter to provide data access for the type</param>
        /// <param name="node">Node to retrieve sibling nodes for</param>
        /// <returns>A collection of user objects</returns>
        public static IEnumerable<T> ElementsAfterSelf<T>(this ITreeAdapter<T> adapter, T node)
        {
            T parent = adapter.Parent(node);
            if (parent != null)
            {
                bool found = false;
                foreach (T element in adapter.Elements(parent))
                {
                    // The same ordering applies here: the test on found runs before the Equals
                    // test, so the node itself is skipped.
                    if (found) yield return element;
                    if (element.Equals(node))
                        found = true;
                }
            }
        }
        #endregion

        #region Drill Downs
        /// <summary>
        /// Generically wires up the recursive drilldown enumeration
        /// of all of the 'breeds' (ie. Descendants, Ancestors, Siblings etc).
        /// </summary>
        private static IEnumerable<ITreeNode<T>> DrillDown<T>(
            this IEnumerable<ITreeNode<T>> nodes,
            Func<ITreeNode<T>, IEnumerable<ITreeNode<T>>> function)
        {
            // The walks are joined one after another with no removal of duplicates. Overlapping
            // inputs, such as a node and its own child, produce some nodes more than once.
            foreach (ITreeNode<T> node in nodes)
                foreach (ITreeNode<T> nodeChild in function(node))
                    yield return nodeChild;
        }

        /// <summary>
        /// Generically wires up the recursive drilldown enumeration
        /// of all of the 'breeds' (ie. Descendants, Ancestors, Siblings etc).
        /// </summary>
        private static IEnumerable<T> DrillDown<T>(
            this ITreeAdapter<T> adapter,
            IEnumerable<T> nodes,
            Func<ITreeAdapter<T>, T, IEnumerable<T>> function)
        {
            // The adapter is passed into the function so that the lambdas passed in need no
            // captured state. The input sequence is read lazily, once per enumeration of the
            // result.
            foreach (T node in nodes)
                foreach (T nodeChild in function(adapter,node))
                    yield return nodeChild;
        }
        #endregion

        #region Drill Down Extension Methods

        /// <summary>
        /// Returns the descendents for each node in the node collection.
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">The type of node collection.</typeparam>
        /// <param name="nodes">A collection that contains the nodes to retrieve the descendents for.</param>
        public static IEnumerable<ITreeNode<T>> Descendants<T>(this IEnumerable<ITreeNode<T>> nodes)
        {
            // The result is each input node's descendants in input order. The input nodes
            // themselves are not included.
            return nodes.DrillDown<T>(node => node.Descendants());
        }

        /// <summary>
        /// Returns a collection of descendants for a collection of objects.
        /// 
        /// Note this collection is not of type Node or INode, but of the
        /// type of node objects that are parents of the node instance.     
        /// </summary>
        public static IEnumerable<T> Descendants<T>(this ITreeAdapter<T> adapter, IEnumerable<T> nodes)
        {
            return adapter.DrillDown<T>(nodes, (treeAdapter, node) => treeAdapter.Descendants<T>(node));
        }
        
        /// <summary>
        /// Returns the descendents and self for each node in the node collection.
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">The type of node collection.</typeparam>
        /// <param name="nodes">A collection that contains the nodes to retrieve the descendents and self for.</param>
        public static IEnumerable<ITreeNode<T>> DescendantsAndSelf<T>(this IEnumerable<ITreeNode<T>> nodes)
        {
            return nodes.DrillDown<T>(node => node.DescendantsAndSelf());
        }

        /// <summary>
        /// Returns a collection of descendants and self for a collection of objects.
        /// 
        /// Note this collection is not of type Node or ITreeNode<T>, but of the
        /// type of node objects that are parents of the node instance.     
        /// </summary>
        public static IEnumerable<T> DescendantsAndSelf<T>(this ITreeAdapter<T> adapter, IEnumerable<T> nodes)
        {
            return adapter.DrillDown<T>(nodes, (treeAdapter, node) => treeAdapter.DescendantsAndSelf<T>(node));
        }

        /// <summary>
        /// Returns the ancestors for each node in the node collection.
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">The type of node collection.</typeparam>
        /// <param name="nodes">A collection that contains the nodes to retrieve the ancestors for.</param>
        public static IEnumerable<ITreeNode<T>> Ancestors<T>(this IEnumerable<ITreeNode<T>> nodes)
        {
            // Ancestors shared by several input nodes are repeated, once for each node. For
            // example, two siblings both yield their parent and the root.
            return nodes.DrillDown<T>(node => node.Ancestors());
        }

        /// <summary>
        /// Returns the ancestors and self for each node in the node collection.
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">The type of node collection.</typeparam>
        /// <param name="nodes">A collection that contains the nodes to retrieve the ancestors and self for.</param>
        public static IEnumerable<ITreeNode<T>> AncestorsAndSelf<T>(this IEnumerable<ITreeNode<T>> nodes)
        {
            return nodes.DrillDown<T>(node => node.AncestorsAndSelf());
        }

        /// <summary>
        /// Returns a collection of ancestors and self for a collection of objects.
        /// 
        /// Note this collection is not of type Node or ITreeNode<T>, but of the
        /// type of node objects that are parents of the node instance.     
        /// </summary>
        public static IEnumerable<T> AncestorsAndSelf<T>(this ITreeAdapter<T> adapter, IEnumerable<T> nodes)
        {
            return adapter.DrillDown<T>(nodes, (treeAdapter, node) => treeAdapter.AncestorsAndSelf<T>(node));
        }

        /// <summary>
        /// Returns the direct children for each node in the node collection.
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">The type of node collection.</typeparam>
        /// <param name="nodes">A collection that contains the nodes to retrieve the direct children for.</param>
        public static IEnumerable<ITreeNode<T>> Elements<T>(this IEnumerable<ITreeNode<T>> nodes)
        {
            return nodes.DrillDown<T>(node => node.Elements());
        }

        /// <summary>
        /// Returns a collection of elements for a collection of objects.
        /// 
        /// Note this collection is not of type Node or ITreeNode<T>, but of the
        /// type of node objects that are parents of the node instance.     
        /// </summary>
        public static IEnumerable<T> Elements<T>(this ITreeAdapter<T> adapter, IEnumerable<T> nodes)
        {
            return adapter.DrillDown<T>(nodes, (treeAdapter, node) => treeAdapter.Elements<T>(node));
        }

        /// <summary>
        /// Returns the direct children and the node itself for each node in the node collection.
        /// 
        /// Makes extensive use of yield and thus requires LINQ to work.
        /// </summary>
        /// <typeparam name="T">The type of node collection.</typeparam>
        /// <param name="nodes">A collection that contains the nodes to retrieve the direct children and node for.</param>
        public static IEnumerable<ITreeNode<T>> ElementsAndSelf<T>(this IEnumerable<ITreeNode<T>> nodes)
        {
            // Each input node is followed directly by its own children before the next input node
            // is processed.
            return nodes.DrillDown<T>(node => node.ElementsAndSelf());
        }
        #endregion
	}
}
