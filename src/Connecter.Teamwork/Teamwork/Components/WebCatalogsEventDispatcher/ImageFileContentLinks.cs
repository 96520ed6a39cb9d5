namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// Where the uploaded thumbnail and full-size image of a preview can be fetched from (links
    /// or, for a local directory storage, file paths).
    /// </summary>
    internal class ImageFileContentLinks
    {
        public string ThumbnailImageLink { get; private set; }
        public string FullSizeImageLink { get; private set; }

        public ImageFileContentLinks(string thumbnailImageLink, string fullSizeImageLink)
        {
            ThumbnailImageLink = thumbnailImageLink;
            FullSizeImageLink = fullSizeImageLink;
        }
    }

    internal static class ImageFileContentLinksExtensions
    {
        /// <summary>
        /// True when there are no links, or neither link is set.
        /// </summary>
        public static bool IsNullOrNone(this ImageFileContentLinks links)
        {
            return links == null || (string.IsNullOrEmpty(links.ThumbnailImageLink) && string.IsNullOrEmpty(links.FullSizeImageLink));
        }
    }
}
