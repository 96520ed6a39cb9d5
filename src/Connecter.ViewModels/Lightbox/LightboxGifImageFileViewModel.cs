/*
 * Lightbox entry for a GIF file that exposes the file's location as a Uri.
 */
using Connecter.IO;
using Connecter.Model;
using System;

namespace Connecter.ViewModels.Lightbox
{
    internal class LightboxGifImageFileViewModel : LightboxImageViewModelBase, ILightboxGifViewModel
    {
        public Uri Uri { get; private set; }

        public LightboxGifImageFileViewModel(FilePath filePath, LightboxSettings lightboxSettings, IPreviewsProvider previewsProvider)
            : base(lightboxSettings, previewsProvider)
        {
            // Throws UriFormatException if FullPath is a relative path; an absolute path becomes a
            // file URI.
            Uri = new Uri(filePath.FullPath);
        }
    }
}
