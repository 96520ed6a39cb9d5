namespace sybelio
{
    /// <summary>
    /// Represents a method that will handle an event containing single value.
    /// </summary>
    /// <typeparam name="T">The type of the value received.</typeparam>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">The event arguments.</param>
    public delegate void SingleValueArgsEventHandler<T>(object sender, SingleValueEventArgs<T> e);
}
