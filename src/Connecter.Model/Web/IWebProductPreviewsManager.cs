namespace Connecter.Model
{
    /// <summary>
    /// Gives the thumbnails and full-size images of web products' previews.
    /// </summary>
    public interface IWebProductPreviewsManager : IPreviewsManager
    {
    }
}
