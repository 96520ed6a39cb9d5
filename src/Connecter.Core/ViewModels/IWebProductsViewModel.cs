/*
 * Tracks whether the mouse is over the web products view.
 */
namespace Connecter.ViewModels
{
    public interface IWebProductsViewModel
    {
        bool IsMouseOver { get; set; }
    }
}
