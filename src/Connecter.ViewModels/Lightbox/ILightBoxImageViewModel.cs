namespace Connecter.ViewModels
{
    /// <summary>
    /// An image shown by the lightbox as a still bitmap (a thumbnail of an item or web product,
    /// an image file, an archive entry, a bitmap). No caller uses a member through it.
    /// </summary>
    public interface ILightBoxImageViewModel
    {
    }
}
