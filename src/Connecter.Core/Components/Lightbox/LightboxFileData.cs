/*
 * Pairs a file path with an optional full-size bitmap preview. Both are set once in the
 * constructor and cannot be changed afterwards.
 */
using System.Windows.Media.Imaging;

using Connecter.IO;

namespace Connecter.Components.Lightbox
{
    public class LightboxFileData
    {
        public FilePath FilePath { get; private set; }

        public BitmapSource FullSizePreview { get; private set; }

        public LightboxFileData(FilePath filePath, BitmapSource fullSizePreview = null)
        {
            FilePath = filePath;
            FullSizePreview = fullSizePreview;
        }
    }
}
