using System.Linq;
using sybelio.Collections;
using sybelio.Linq;

namespace Connecter.ViewModels
{
    /// <summary>
    /// Position of a node in a tree walked through its adapter.
    /// </summary>
    internal static class TreeAdapterExtensions
    {
        /// <summary>
        /// The number of ancestors of the node: 0 for a root.
        /// </summary>
        public static int Depth<T>(this ITreeAdapter<T> adapter, T node)
        {
            return adapter.Ancestors(node).Count();
        }

        /// <summary>
        /// True for a node without children.
        /// </summary>
        public static bool IsLeaf<T>(this ITreeAdapter<T> adapter, T node)
        {
            return adapter.ChildrenCount(node) == 0;
        }
    }
}
