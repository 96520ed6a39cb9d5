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
                // The Bitmap reads from the stream while the stream is still open, before it is
                // disposed.
                return new Bitmap(outStream);
            }
        }

        public static Task<Bitmap> BitmapFromSourceAsync(BitmapSource bitmapSource)
        {
            return Task.Run(() => BitmapFromSource(bitmapSource));
        }
    }
}
