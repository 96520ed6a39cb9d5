namespace Connecter
{
    /// <summary>
    /// A notification about a change on an existing workspace
    /// </summary>
    public interface IWorkspaceChangeNotification
    {
        /// <summary>
        /// The content of the message describing the change
        /// </summary>
        string Message { get; }

        /// <summary>
        /// Is this change something that happened in this app instance?
        /// </summary>
        bool IsChangeFromThisAppInstance { get; }
    }
}
