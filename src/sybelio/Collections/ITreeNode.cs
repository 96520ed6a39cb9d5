namespace sybelio.Collections
{
    using System.Collections.Generic;

    /// <summary>
    /// A node of a tree that knows its parent and children, walked by the LinqToTrees axes.
    /// </summary>
    public interface ITreeNode<T>
    {
        /// <summary>
        /// Null for the root.
        /// </summary>
        ITreeNode<T> Parent { get; }

        IEnumerable<ITreeNode<T>> Children { get; }

        int ChildrenCount { get; }

        ITreeNode<T> GetChild(int index);
    }
}
