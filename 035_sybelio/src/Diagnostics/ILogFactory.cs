namespace sybelio.Diagnostics
{
    /// <summary>
    /// Hands out the loggers <see cref="Log"/> writes through. A null or empty name asks the
    /// factory to name the logger after the calling type itself.
    /// </summary>
    public interface ILogFactory
    {
        ILog GetLogger(string name);
    }
}
