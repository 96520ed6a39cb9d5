namespace Connecter.ViewModels
{
    /// <summary>
    /// Which row edge of the gallery an item sits on, if any.
    /// </summary>
    public enum GalleryItemRowPosition
    {
        None,
        Top,
        Bottom,
        // The name the gallery view uses for Bottom.
        Last = Bottom
    }
}
