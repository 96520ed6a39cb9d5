namespace Connecter.Views
{
    /// <summary>
    /// Gallery tile view; holds the icon factory its tiles and converters share.
    /// </summary>
    public partial class GalleryItemView
    {
        public static readonly GalleryItemIconFactory IconFactory = new GalleryItemIconFactory();
    }
}
