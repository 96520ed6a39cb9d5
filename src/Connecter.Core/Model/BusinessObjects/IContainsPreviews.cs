/*
 * Declares access to an object's image previews, a main preview and a count, with an event raised
 * when previews change; ImagePreviewsChangeAction names the two kinds of change, add and remove.
 */
using sybelio;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
    public interface IContainsPreviews
    {
        int ImagePreviewsCount { get; }

        IImagePreview MainImagePreview { get; }

        IEnumerable<IImagePreview> GetImagePreviews();

        event ImagePreviewsChangedEventHandler ImagePreviewsChanged;
    }

    public delegate void ImagePreviewsChangedEventHandler(object sender, ImagePreviewsChangedEventArgs e);

    public enum ImagePreviewsChangeAction
    {
        Add,
        Remove
    }
}
