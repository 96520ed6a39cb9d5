/*
 * Lets callers toggle the main window's state.
 */
namespace Connecter.ViewModels
{
    public interface IMainWindowViewModel
    {
        void ToggleWindowState();
    }
}
