namespace sybelio
{
    using System;

    /// <summary>
    /// Holds old and new value for a given change.
    /// </summary>
    /// <typeparam name="T">The type of the object being changed.</typeparam>
    public class OldNewValueEventArgs<T> : EventArgs, IOldNewValueEventArgs<T>
    {
        /// <summary>
        /// Gets the old value (before the change).
        /// </summary>
        public T OldValue { get; protected set; }

        /// <summary>
        /// Gets the new value (after the change).
        /// </summary>
        public T NewValue { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OldNewValueEventArgs&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        public OldNewValueEventArgs(T oldValue, T newValue)
        {
            // The setters are protected, so only a subclass can change these values after
            // construction.
            OldValue = oldValue;
            NewValue = newValue;
        }

        /// <summary>
        /// Returns a string representation of the object.
        /// </summary>
        /// <returns>A string representation of the object.</returns>
        public override string ToString()
        {
            // The values are passed to string.Format, which formats a null value as an empty
            // string.
            return string.Format("OldValue is: {0}, NewValue is: {1}", OldValue, NewValue);
        }
    }
}
