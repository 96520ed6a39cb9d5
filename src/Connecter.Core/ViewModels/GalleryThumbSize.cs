/*
 * The three thumbnail sizes a gallery can display, smallest first.
 */
namespace Connecter.ViewModels
{
    public enum GalleryThumbSize
    {
        Tiny,
        Small,
        Large
    }
}
