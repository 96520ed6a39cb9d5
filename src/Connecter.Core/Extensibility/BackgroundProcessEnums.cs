namespace Connecter.Extensibility
{
    public enum BackgroundProcessStartupType
    {
        Manual,
        Automatic
    }

    /// <summary>
    /// None is the default (zero) value and is separate from NotRunning.
    /// </summary>
    public enum BackgroundProcessStatus
    {
        None,
        NotRunning,
        NotSupported,
        Initializing,
        Starting,
        Running,
        Stopping,
        Stopped,
        Errored,
        Finished
    }
}
