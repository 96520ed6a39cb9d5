namespace Connecter.Components.InterUserMessaging
{
    /// <summary>
    /// Marker for a message that one user of the app sends to another (serialized by
    /// InterUserMessageSerializer and processed by InterUserMessageService).
    /// </summary>
    public interface IInterUserAppMessage
    {
    }
}
