using System.Windows.Media.Imaging;
using System.IO;
using System.Drawing;
using System.Windows.Threading;

namespace Sybelio.FileFormats.Core.Utils
{
	public static class BitmapUtils
	{
		public static Bitmap ToBitmap(this BitmapSource bitmapSource) {
			Bitmap bitmap;
			// The bitmap is created while the stream is still open, and the stream is disposed
			// after that, so the bitmap must not depend on it later.
			using (var outStream = new MemoryStream()) {
				// Encoding to BMP gives a format that System.Drawing's Bitmap constructor can read
				// from a stream.
				BitmapEncoder encoder = new BmpBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
				encoder.Save(outStream);
				bitmap = new Bitmap(outStream);
			}
			return bitmap;
		}
    }
}
