/*
 * Web product details initialized with a context object, with calls to switch among the gallery,
 * description and files tabs.
 */
namespace Connecter.ViewModels
{
    public interface IWebProductDetailsViewModel
    {
        void Initialize(object context);

        void SwitchToGalleryTab();
        void SwitchToDescriptionTab();
        void SwitchToFilesTab();
    }
}
