namespace sybelio
{
    /// <summary>
    /// Represents an object holding a single value.
    /// </summary>
    /// <typeparam name="T">The type of the object holder.</typeparam>
    public interface ISingleValueEventArgs<T>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        T Value { get; }
    }
}
