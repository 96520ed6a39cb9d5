using System.Collections.Generic;

namespace Connecter
{
    /// <summary>
    /// Adding several items to and removing the last item from collections that have no such
    /// methods of their own (entity collections, point lists).
    /// </summary>
    public static class ListExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Removes the last item; an empty list is left as it is.
        /// </summary>
        public static void RemoveLast<T>(this IList<T> list)
        {
            if (list.Count > 0)
            {
                list.RemoveAt(list.Count - 1);
            }
        }
    }
}
