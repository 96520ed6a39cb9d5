namespace sybelio.Collections
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;

    /// <summary>
    /// The items a collection change added or removed, never null (empty where the change has none,
    /// as for Reset).
    /// </summary>
    public static class NotifyCollectionChangedEventArgsExtensions
    {
        private static readonly IList NoItems = new object[0];

        public static IList GetAddedItems(this NotifyCollectionChangedEventArgs e)
        {
            return e.NewItems ?? NoItems;
        }

        public static IList GetRemovedItems(this NotifyCollectionChangedEventArgs e)
        {
            return e.OldItems ?? NoItems;
        }

        public static IEnumerable<T> GetAddedItems<T>(this NotifyCollectionChangedEventArgs e)
        {
            return e.GetAddedItems().Cast<T>();
        }

        public static IEnumerable<T> GetRemovedItems<T>(this NotifyCollectionChangedEventArgs e)
        {
            return e.GetRemovedItems().Cast<T>();
        }
    }
}
