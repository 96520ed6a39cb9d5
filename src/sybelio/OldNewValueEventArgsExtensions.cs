namespace sybelio
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Extension class for <see cref="OldNewValueEventArgs&lt;T&gt;"/>.
    /// </summary>
    public static class OldNewValueEventArgsExtensions
    {
        /// <summary>
        /// Returns an enumerable containing the new items added to a list between
        /// the old and new values.
        /// </summary>
        /// <typeparam name="T">The type of the element in the list.</typeparam>
        /// <param name="args">The object containing the old and new values.</param>
        /// <returns>An enumerable collection with the new items (the items in <see cref="NewValue"/>
        /// but not in <see cref="OldValue"/>.
        /// </returns>
        public static IEnumerable<T> GetAddedItems<T>(this IOldNewValueEventArgs<IEnumerable<T>> args)
        {
            // Except is deferred and set-based. It reads both sequences when enumerated, drops
            // duplicates and throws if either value is null. Old {1,2,2} and new {2,3} give added
            // {3}.
            return args.NewValue.Except(args.OldValue);
        }

        /// <summary>
        /// Returns an enumerable containing the removed items from a list between
        /// the old and new values.
        /// </summary>
        /// <typeparam name="T">The type of the element in the list.</typeparam>
        /// <param name="args">The object containing the old and new values.</param>
        /// <returns>An enumerable collection with the removed items (the items in <see cref="OldValue"/>
        /// but not in <see cref="NewValue"/>.
        /// </returns>
        public static IEnumerable<T> GetRemovedItems<T>(this IOldNewValueEventArgs<IEnumerable<T>> args)
        {
            // With old {1,2,2} and new {2,3} this gives removed {1}. A change only in how often 2
            // appears is never reported.
            return args.OldValue.Except(args.NewValue);
        }
    }
}
