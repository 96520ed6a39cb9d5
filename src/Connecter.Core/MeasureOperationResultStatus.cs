namespace Connecter
{
    /// <summary>
    /// The result status of a measurement operation
    /// </summary>
    public enum MeasureOperationResultStatus
    {
        /// <summary>
        /// The operation finished successfully
        /// </summary>
        Successful = 0,
        /// <summary>
        /// The operation failed
        /// </summary>
        Failed = 1,
        /// <summary>
        /// The operation was cancelled
        /// </summary>
        Cancelled = 2
    }
}
