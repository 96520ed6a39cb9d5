/*
 * A web product that loads and unloads its thumbnail on demand.
 */
namespace Connecter.ViewModels
{
    public interface IWebProductViewModel
    {
        void LoadThumbnail();
        void UnloadThumbnail();
    }
}
