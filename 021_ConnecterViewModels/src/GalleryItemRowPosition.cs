namespace Connecter.ViewModels
{
    /// <summary>
    /// Which row edge of the gallery an item sits on, if any.
    /// </summary>
    public enum GalleryItemRowPosition
    {
        None,
        Top,
        Bottom
    }
}
