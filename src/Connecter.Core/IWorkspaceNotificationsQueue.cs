namespace Connecter
{
    /// <summary>
    /// A queue of change notifications for the current workspace.
    /// </summary>
    public interface IWorkspaceNotificationsQueue : ICommonNotificationsQueue<IWorkspaceChangeNotification>
    {
        /// <summary>
        /// Whether this particular notification solution is supported or not.
        /// </summary>
        bool IsSupported { get; }
    }
}
