namespace sybelio
{
    using System;

    /// <summary>
    /// Holds a single value.
    /// </summary>
    /// <typeparam name="T">The type of object hold.</typeparam>
    public class SingleValueEventArgs<T> : EventArgs, ISingleValueEventArgs<T>
    {
        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Value { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="SingleValueEventArgs&lt;T&gt;" /> class.
        /// </summary>
        /// <param name="value">The value.</param>
        public SingleValueEventArgs(T value)
        {
            // The setter is protected, so only a subclass can replace the value after
            // construction.
            Value = value;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // ToString is called on Value directly, so for a reference type T the value must be
            // non-null here.
            return string.Format("Value is: {0}", Value.ToString());
        }
    }
}
