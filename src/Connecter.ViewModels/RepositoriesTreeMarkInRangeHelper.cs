/*
 * Marks every visible node between two nodes of a repositories tree, as in a shift-click range
 * selection. The root-level list view supplies the order of the roots. MarkRange picks a strategy
 * according to whether each end is a root, and the node extension methods mark inside a single
 * root's subtree. Roots strictly between the two ends are marked together with their expanded
 * descendants.
 */
using System;
using System.Windows.Data;


namespace Connecter.ViewModels
{
    internal class RepositoriesTreeMarkInRangeHelper
    {
        public RepositoriesTreeMarkInRangeHelper(ListCollectionView rootNodes)
        {
            mRootNodes = rootNodes;
        }


        public void MarkRange(IMarkable from, IMarkable to)
        {
            // With no roots there is no range to mark. With no start node, the first root in view
            // order is used.
            if (mRootNodes.Count == 0)
                return;

            var fromNode = from as RepositoriesTreeNodeViewModelBase;
            // The end node is cast directly, so it must be a tree node view model; only the start
            // may be missing.
            var toNode = (RepositoriesTreeNodeViewModelBase)to;

            if (fromNode == null)
            {
                fromNode = (RepositoriesTreeNodeViewModelBase)mRootNodes.GetItemAt(0);
            }

            fromNode.IsMarked = true;

            var fromRoot = fromNode.IsRoot;
            var toRoot = toNode.IsRoot;

            if (fromRoot)
            {
                if (toRoot)
                {
                    MarkRange_RootToRoot(fromNode, toNode);
                }
                else
                {
                    MarkRange_RootToNonRoot(fromNode, toNode);
                }
            }
            else
            {
                if (toRoot)
                {
                    // Only the end is a root here, so the ends are swapped to reuse the
                    // root-to-non-root path. That path does not mark its root argument, so the
                    // root is marked here.
                    toNode.IsMarked = true;
                    MarkRange_RootToNonRoot(toNode, fromNode);
                }
                else
                {
                    MarkRange_NonRootToNonRoot(fromNode, toNode);
                }
            }
        }

        private void MarkRange_RootToRoot(RepositoriesTreeNodeViewModelBase fromRootNode, RepositoriesTreeNodeViewModelBase toRootNode)
        {
            var firstIndex = mRootNodes.IndexOf(fromRootNode);
            var lastIndex = mRootNodes.IndexOf(toRootNode);

            //Mark the first and last node and all root nodes in between.
            fromRootNode.IsMarked = true;
            if (firstIndex != lastIndex)
            {
                if (firstIndex > lastIndex)
                {
                    var index = firstIndex;
                    firstIndex = lastIndex;
                    lastIndex = index;
                }

                // The loop stops before lastIndex, so the lower root is marked with its children
                // and the higher one alone. For roots 3 and 1 the indexes are swapped to 1..3:
                // roots 1 and 2 are marked with their subtrees, and root 3 is marked by itself
                // below.
                for (int i = firstIndex; i < lastIndex; i++)
                {
                    var rootNode = (RepositoriesTreeNodeViewModelBase)mRootNodes.GetItemAt(i);
                    rootNode.MarkSelfAndChildren();
                }
            }
            toRootNode.IsMarked = true;
        }

        private void MarkRange_RootToNonRoot(RepositoriesTreeNodeViewModelBase fromRootNode, RepositoriesTreeNodeViewModelBase toNode)
        {
            var toNodeRoot = toNode.Root;
            // When both ends share a root, the nodes from the root down to the target are marked.
            if (fromRootNode == toNodeRoot)
            {
                toNode.MarkFromRootToSelf();
            }
            else
            {
                var fromIndex = mRootNodes.IndexOf(fromRootNode);
                var toIndex = mRootNodes.IndexOf(toNodeRoot);

                // Example, from-root at 4 and target's root at 1: the target marks itself down to
                // the end of root 1, and the loop runs 2..3, while root 4 stays marked without its
                // children. Example, from-root at 1 and target's root at 4: the target is marked
                // from root 4 down, and the loop marks roots 1 to 3 with their subtrees.
                if (fromIndex >= toIndex)
                {
                    toNode.MarkFromLastRootChildUpToSelf();
                    var index = fromIndex;
                    fromIndex = toIndex + 1;
                    toIndex = index;
                }
                else
                {
                    toNode.MarkFromRootToSelf();
                }

                for (int i = fromIndex; i < toIndex; i++)
                {
                    var rootNode = (RepositoriesTreeNodeViewModelBase)mRootNodes.GetItemAt(i);
                    rootNode.MarkSelfAndChildren();
                }
            }
        }

        private void MarkRange_NonRootToNonRoot(RepositoriesTreeNodeViewModelBase fromNode, RepositoriesTreeNodeViewModelBase toNode)
        {
            var fromRoot = fromNode.Root;
            var toRoot = toNode.Root;

            var firstDatabaseIndex = mRootNodes.IndexOf(fromRoot); 
            var lastDatabaseIndex = mRootNodes.IndexOf(toRoot);

            if (firstDatabaseIndex == lastDatabaseIndex)
            {
                //Startnode and endnode are in the same tree.
                fromNode.MarkRangeFromSelfToNodeFromSameTree(toNode);
                return;
            }

            var startIndex = 0;
            var lastIndex = 0;

            // Example, start in root 1 and end in root 3: the start is marked down to the end of
            // root 1, the end from root 3 down to itself, and the inclusive loop marks root 2.
            if (firstDatabaseIndex < lastDatabaseIndex)
            {
                fromNode.MarkFromLastRootChildUpToSelf();
                toNode.MarkFromRootToSelf();
                startIndex = firstDatabaseIndex + 1;
                lastIndex = lastDatabaseIndex - 1;
            }
            else
            {
                fromNode.MarkFromRootToSelf();
                toNode.MarkFromLastRootChildUpToSelf();
                startIndex = lastDatabaseIndex + 1;
                lastIndex = firstDatabaseIndex - 1;
            }

            // The bounds exclude both end roots, which the two calls above have already handled.
            for (int i = startIndex; i <= lastIndex; i++)
            {
                var rootNode = (RepositoriesTreeNodeViewModelBase)mRootNodes.GetItemAt(i);
                rootNode.MarkSelfAndChildren();
            }
        }


        private readonly ListCollectionView mRootNodes;
    }
}
