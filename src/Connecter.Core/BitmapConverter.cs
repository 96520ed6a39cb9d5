using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter
{
    public static class BitmapConverter
    {
        /// <summary>
        /// Goes through a BMP-encoded memory stream to convert a WPF bitmap into a GDI+ Bitmap.
        /// </summary>
        public static Bitmap BitmapFromSource(BitmapSource bitmapSource)
        {
            using (var outStream = new MemoryStream())
            {
	            var enc = new BmpBitmapEncoder() {Frames = {BitmapFrame.Create(bitmapSource)}};
				enc.Save(outStream);
                // The Bitmap is copied while the stream is still open, so the result does not
                // depend on the stream once it is disposed.
                using (var streamBitmap = new Bitmap(outStream))
                {
                    return new Bitmap(streamBitmap);
                }
            }
        }

        public static Task<Bitmap> BitmapFromSourceAsync(BitmapSource bitmapSource)
        {
            return Task.Run(() => BitmapFromSource(bitmapSource));
        }
    }
}
