namespace Connecter.ViewModels.Workspaces
{
    /// <summary>
    /// Specifies the result of a workspace operation.
    /// </summary>
    internal enum WorkspaceActionResult
    {
        /// <summary>
        /// No operation has been performed.
        /// </summary>
        None,

        /// <summary>
        /// The operation has finished successfully.
        /// </summary>
        Successful,

        /// <summary>
        /// The operaiton has been cancelled.
        /// </summary>
        Canceled,

        /// <summary>
        /// The operation has failed.
        /// </summary>
        Failed,
    }
}
