/*
 * Compares two tree nodes by their Parent reference and their Index, to tell whether they are
 * siblings and on which side of one node the other lies.
 */
namespace Connecter.ViewModels
{
    public static class TreeNodeBaseViewModelExtensions
    {
        public static bool IsFromSameLevelAs<T>(this TreeNodeBaseViewModel<T> node, TreeNodeBaseViewModel<T> other)
        {
            TreeNodeBaseViewModel<T> parent = node.Parent;
            // Two root nodes (both parents null) count as the same level.
            return parent == null ? other.Parent == null : ReferenceEquals(parent, other.Parent);
        }

        public static bool IsPositionedAfter<T>(this TreeNodeBaseViewModel<T> node, TreeNodeBaseViewModel<T> other)
        {
            // Compares Index values only and never checks the parents, so the result is a sibling
            // order only when IsFromSameLevelAs also holds.
            return node.Index > other.Index;
        }

        public static bool IsPositionedBefore<T>(this TreeNodeBaseViewModel<T> node, TreeNodeBaseViewModel<T> other)
        {
            return node.Index < other.Index;
        }

        public static NeighbourPosition GetNeightbourPosition<T>(this TreeNodeBaseViewModel<T> node, TreeNodeBaseViewModel<T> other)
        {
            // The answer is given from node's point of view: with node at Index 2 and other at 5,
            // other comes After; equal indexes fall through to Before.
            return other.IsPositionedAfter(node) ? NeighbourPosition.After : NeighbourPosition.Before;
        }
    }
}
