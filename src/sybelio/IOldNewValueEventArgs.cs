namespace sybelio
{
    /// <summary>
    /// Represents an object holding old and new value.
    /// </summary>
    /// <typeparam name="T">The type of the object</typeparam>
    public interface IOldNewValueEventArgs<T>
    {
        /// <summary>
        /// Gets the old value.
        /// </summary>
        T OldValue { get; }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        T NewValue { get; }
    }
}
