/*
 * Whether a gallery entry shows a single item or a stack.
 */
namespace Connecter.ViewModels
{
    public enum GalleryItemViewType
    {
        Item,
        Stack
    }
}
