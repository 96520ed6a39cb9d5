namespace Connecter
{
    /// <summary>
    /// The priority of an operation.
    /// </summary>
    public enum RelativePriority
    {
        /// <summary>
        /// Low priority
        /// </summary>
        Low,
        /// <summary>
        /// The normal/middle priority
        /// </summary>
        Mid,
        /// <summary>
        /// High priority
        /// </summary>
        High
    }
}
