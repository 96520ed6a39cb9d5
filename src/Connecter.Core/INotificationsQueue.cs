namespace Connecter
{
    /// <summary>
    /// The queue of application notifications listed in the notifications drop-down.
    /// </summary>
    public interface INotificationsQueue : ICommonNotificationsQueue<INotification>
    {
    }
}
