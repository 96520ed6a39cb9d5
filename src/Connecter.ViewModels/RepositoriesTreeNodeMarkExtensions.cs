/*
 * Extension methods that mark ranges of nodes in a repositories tree. Children are visited only
 * under expanded nodes, so a collapsed subtree contributes just its top node. MarkFromRootToSelf
 * marks a node, its ancestors and every earlier sibling subtree along the way up.
 * MarkFromLastRootChildUpToSelf marks the node's subtree and every later sibling subtree up the
 * chain, without marking the ancestors. MarkRangeFromSelfToNodeFromSameTree chooses between a
 * sibling range, an ancestor-to-descendant walk and a walk across sibling subtrees under a common
 * parent.
 */
using System.Collections.Generic;
using System.Linq;


namespace Connecter.ViewModels
{
    internal static class RepositoriesTreeNodeMarkExtensions
    {
        public static void MarkUpToSelfCore(this RepositoriesTreeNodeViewModelBase node, bool includeSelf)
        {
            if (includeSelf)
            {
                node.MarkSelfAndChildren();
            }

            var parentNode = node.TypedParent;
            if(parentNode != null)
            {
                // The later siblings' subtrees follow this node in display order. Recursing with
                // includeSelf false leaves the ancestors themselves unmarked, since they are shown
                // above it.
                parentNode.PartiallyMarkAllDescendantsCore(node, false);
                parentNode.MarkUpToSelfCore(false);
            }
        }

        public static void MarkChildrenOnlyCore(this RepositoriesTreeNodeViewModelBase node,
            bool directChildrenOnly = false)
        {
            // A collapsed node keeps its descendants unmarked; the directChildrenOnly flag stops
            // the descent after one level.
            if (!node.IsExpanded)
            {
                return;
            }

            foreach (var child in node.GetTypedChildren())
            {
                child.IsMarked = true;
                if (!directChildrenOnly)
                {
                    child.MarkChildrenOnlyCore(directChildrenOnly);
                }
            }
        }

        public static void PartiallyMarkAllDescendantsCore(this RepositoriesTreeNodeViewModelBase node, RepositoriesTreeNodeViewModelBase referenceNode, bool toTop)
        {
            var start = 0;
            var end = node.ChildrenCount - 1;
            // With five children and the reference at 2, toTop marks children 0 and 1, and
            // otherwise children 3 and 4. A reference at the first or last position leaves nothing
            // to mark.
            var refIndex = node.GetChildIndex(referenceNode);

            if (toTop)
            {
                if (refIndex == 0)
                {
                    return;
                }
                else
                {
                    end = refIndex - 1;
                }
            }
            else
            {
                if (refIndex == (node.ChildrenCount - 1))
                {
                    return;
                }
                start = refIndex + 1;
            }

            for (int childIndex = start; childIndex <= end; childIndex++)
            {
                var child = (RepositoriesTreeNodeViewModelBase)node.GetChildAt(childIndex);
                child.MarkSelfAndChildren();
            }
        }

        public static void MarkRangeFromSelfToNodeFromDifferentSubtree(this RepositoriesTreeNodeViewModelBase node, RepositoriesTreeNodeViewModelBase toNode)
        {
            var parentNode = node.FindCommonParent(toNode);

            var fromChild =
                parentNode.GetTypedChildren().FirstOrDefault(n => n.ContainsInSubTree(node));

            var toChild =
                parentNode.GetTypedChildren().FirstOrDefault(n => n.ContainsInSubTree(toNode));

            var fromIndex = parentNode.GetChildIndex(fromChild);
            var toIndex = parentNode.GetChildIndex(toChild);

            node.IsMarked = true;

            if(fromIndex != toIndex)
            {
                var visitedNodes = new HashSet<RepositoriesTreeNodeViewModelBase>();

                var startNode = node;
                var endNode = toNode;
                // The walk always runs from the end that comes first under the common parent, so
                // the two nodes are swapped when they were given in reverse order.
                if(fromIndex > toIndex)
                {
                    startNode = toNode;
                    endNode = node;
                }

                // Each pass scans the current parent from startNode's position onward. When it
                // moves up, the previous parent is already in visitedNodes and is skipped, so only
                // later siblings are scanned. The loop stops once the end node is reached or there
                // is no parent left.
                while(true)
                {
                    var currentParent = startNode.TypedParent;
                    if (currentParent == null || currentParent.MarkDescendantsCore(startNode, endNode, visitedNodes) != null)
                    {
                        break;
                    }

                    startNode = currentParent;
                }
            }

            toNode.IsMarked = true;
        }

        public static RepositoriesTreeNodeViewModelBase MarkDescendantsCore(
            this RepositoriesTreeNodeViewModelBase node, RepositoriesTreeNodeViewModelBase startAtChild, RepositoriesTreeNodeViewModelBase stopAtNode, HashSet<RepositoriesTreeNodeViewModelBase> visitedNodes)
        {
            // Add returns false for a node seen before, which stops the scan from covering a
            // subtree twice; a collapsed node is recorded but its children are not scanned.
            if (!visitedNodes.Add(node) || !node.IsExpanded)
            {
                return null;
            }

            var startIndex = 0;
            if(startAtChild != null)
            {
                startIndex = node.GetChildIndex(startAtChild);
            }

            // A pre-order walk that marks each child before its subtree. It returns the node whose
            // child is stopAtNode; the stop node itself is left for the caller to mark.
            for (int i = startIndex; i < node.ChildrenCount; i++)
            {
                var childNode = (RepositoriesTreeNodeViewModelBase)node.GetChildAt(i);

                //This node was already marked. Directly move to next child.
                if(visitedNodes.Contains(childNode))
                {
                    continue;
                }
                
                //Found last node. Return.
                if (childNode == stopAtNode)
                {
                    return node;
                }

                childNode.IsMarked = true;
                var resultNode = childNode.MarkDescendantsCore(null, stopAtNode, visitedNodes);

                if (resultNode != null)
                {
                    return resultNode;
                }
            }

            return null;
        }

        public static void MarkFromRootToSelf(this RepositoriesTreeNodeViewModelBase node)
        {
            node.IsMarked = true;

            var parent = node.Parent as RepositoriesTreeNodeViewModelBase;
            if (parent != null)
            {
                // toTop marks the children before this node, which come earlier in display order;
                // the recursion then marks the parent itself.
                parent.PartiallyMarkAllDescendantsCore(node, true);
                parent.MarkFromRootToSelf();
            }
        }
        
        public static void MarkFromLastRootChildUpToSelf(this RepositoriesTreeNodeViewModelBase node)
        {
            node.MarkUpToSelfCore(true);
        }
        
        public static void MarkSelfAndChildren(this RepositoriesTreeNodeViewModelBase node, bool directChildrenOnly = false)
        {
            node.IsMarked = true;
            node.MarkChildrenOnlyCore(directChildrenOnly);
        }

        public static void MarkChildrenInRange(this RepositoriesTreeNodeViewModelBase node, RepositoriesTreeNodeViewModelBase fromChild, RepositoriesTreeNodeViewModelBase toChild, bool directChildrenOnly = false)
        {
            var startIndex = node.GetChildIndex(fromChild);
            var lastIndex = node.GetChildIndex(toChild);

            // When both ends are the same child, only that child is marked, without its subtree.
            if (startIndex == lastIndex)
            {
                fromChild.IsMarked = true;
                return;
            }

            if (startIndex > lastIndex)
            {
                var temp = startIndex;
                startIndex = lastIndex;
                lastIndex = temp;
            }

            for (int i = startIndex; i <= lastIndex; i++)
            {
                var child = (RepositoriesTreeNodeViewModelBase)node.GetChildAt(i);
                if (directChildrenOnly)
                {
                    child.IsMarked = true;
                }
                else
                {
                    child.MarkSelfAndChildren();
                }
            }
        }

        public static void MarkFromSelfToDescendant(this RepositoriesTreeNodeViewModelBase node, RepositoriesTreeNodeViewModelBase toNode)
        {
            node.IsMarked = true;
            // The walk goes in display order from this node's first child until it meets toNode,
            // so everything shown between the two nodes is marked.
            node.MarkDescendantsCore(null, toNode, new HashSet<RepositoriesTreeNodeViewModelBase>());
            toNode.IsMarked = true;
        }


        public static void MarkRangeFromSelfToNodeFromSameTree(this RepositoriesTreeNodeViewModelBase node, RepositoriesTreeNodeViewModelBase toNode)
        {
            // Siblings mark the inclusive range between them with their subtrees. Otherwise the
            // ancestor-to-descendant cases come first, and only unrelated nodes go through the
            // common-parent walk.
            if (node.Parent == toNode.Parent)
            {
                node.TypedParent.MarkChildrenInRange(node, toNode);
            }
            else
            {
                if (node.ContainsInSubTree(toNode))
                {
                    node.MarkFromSelfToDescendant(toNode);
                }
                else if (toNode.ContainsInSubTree(node))
                {
                    toNode.MarkFromSelfToDescendant(node);
                }
                else
                {
                    node.MarkRangeFromSelfToNodeFromDifferentSubtree(toNode);
                }
            }
        }
    }
}
