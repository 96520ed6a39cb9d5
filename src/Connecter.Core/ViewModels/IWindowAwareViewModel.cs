/*
 * A view model told when its window opens, is closing, closes, is activated or is deactivated. It
 * raises show, hide and close requests, and OnWindowClosing returns a bool.
 */
namespace Connecter.ViewModels
{
    public interface IWindowAwareViewModel : ICloseRequestViewModel
    {
        IViewModelRequest ShowWindowRequest { get; }
        IViewModelRequest HideWindowRequest { get; }

        void OnWindowOpened();
        bool OnWindowClosing();
        void OnWindowClosed();

        void OnWindowActivated();
        void OnWindowDeactivated();
    }
}
