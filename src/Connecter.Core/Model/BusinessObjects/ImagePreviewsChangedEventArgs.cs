using System;
using System.Collections.Generic;

namespace Connecter.Model.BusinessObjects
{
    /// <summary>
    /// Which previews of an item or web product were changed and how.
    /// </summary>
    public class ImagePreviewsChangedEventArgs : EventArgs
    {
        public ImagePreviewsChangeAction Action { get; private set; }

        public ICollection<IImagePreview> Previews { get; private set; }

        public ImagePreviewsChangedEventArgs(ImagePreviewsChangeAction action, ICollection<IImagePreview> previews)
        {
            Action = action;
            Previews = previews;
        }
    }
}
