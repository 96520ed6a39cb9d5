/*
 * Requests raised to focus or unfocus the search box.
 */
namespace Connecter.ViewModels
{
    public interface IMainAreaViewModel
    {
        IViewModelRequest FocusSearchBoxRequest { get; }
        IViewModelRequest UnfocusSearchBoxRequest { get; }
    }
}
