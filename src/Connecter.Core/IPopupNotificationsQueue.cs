namespace Connecter
{
    /// <summary>
    /// The queue of pop-up notifications shown to the user; the extension methods in
    /// IPopupNotificationsQueueExtensions build the notifications pushed here.
    /// </summary>
    public interface IPopupNotificationsQueue : ICommonNotificationsQueue<IPopupNotification>
    {
    }
}
