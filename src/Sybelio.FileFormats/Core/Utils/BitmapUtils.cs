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
			// The bitmap is copied while the stream is still open, so the result does not depend
			// on the stream once it is disposed.
			using (var outStream = new MemoryStream()) {
				// Encoding to BMP gives a format that System.Drawing's Bitmap constructor can read
				// from a stream.
				BitmapEncoder encoder = new BmpBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
				encoder.Save(outStream);
				using (var streamBitmap = new Bitmap(outStream)) {
					bitmap = new Bitmap(streamBitmap);
				}
			}
			return bitmap;
		}
    }
}
