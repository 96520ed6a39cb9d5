/*
 * Copies the items an ICollectionView currently yields into a new List, either as plain objects or
 * cast to a chosen type.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Connecter.ViewModels
{
    internal static class ICollectionViewExtensions
    {
        public static List<object> ToList(this ICollectionView view)
        {
            var list = new List<object>();
            foreach (object element in view)
            {
                list.Add(element);
            }
            return list;
        }

        public static List<T> ToList<T>(this ICollectionView view)
        {
            var list = new List<T>();
            // The explicit type in this foreach casts each element to T, so an element of another
            // type throws InvalidCastException partway through the copy.
            foreach (T element in view)
            {
                list.Add(element);
            }
            return list;
        }
    }
}
