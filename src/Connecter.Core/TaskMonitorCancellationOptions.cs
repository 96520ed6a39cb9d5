namespace Connecter
{
    /// <summary>
    /// Values are powers of two, so they can be combined as flags.
    /// </summary>
    public enum TaskMonitorCancellationOptions
    {
        None = 0,
        CancelContinuations = 1
    }
}
