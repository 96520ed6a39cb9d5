namespace Connecter.ViewModels
{
    /// <summary>
    /// The notification is supplied in Initialize, and the view closes itself on
    /// CloseWindowRequest.
    /// </summary>
    public interface IPopupNotificationViewModel
    {
        IViewModelRequest CloseWindowRequest { get; }
        void Initialize(IPopupNotification notification);
    }
}
