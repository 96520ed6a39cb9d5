/*
 * Repeats one bitmap in a grid of rows and columns on a single new frozen bitmap, either directly
 * or on a thread-pool thread.
 */
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Connecter.Media;

namespace Connecter {
	public static class BitmapTiler {
		/// <summary>
		/// The canvas keeps the source's DPI, format and palette, and the source pixels are read
		/// once and then written into each cell. A 10×5 source with 2 rows and 3 columns gives a
		/// 30×10 canvas, with copies at x 0, 10 and 20 on y 0 and again on y 5.
		/// </summary>
		public static BitmapSource Tile( BitmapSource bitmap, int rowsCount, int columnsCount ) {
			WriteableBitmap canvas = new WriteableBitmap( bitmap.PixelWidth * columnsCount, bitmap.PixelHeight * rowsCount, bitmap.DpiX, bitmap.DpiY, bitmap.Format, bitmap.Palette );
			BitmapPixelData pixelData = bitmap.ReadPixels();
			int xOffset = 0;
			int yOffset = 0;
			for( int row = 0; row < rowsCount; row++ ) {
				for( int column = 0; column < columnsCount; column++ ) {
					canvas.WritePixels( new System.Windows.Int32Rect( xOffset, yOffset, bitmap.PixelWidth, bitmap.PixelHeight ), pixelData.Pixels, pixelData.Stride, 0 );
					xOffset += bitmap.PixelWidth;
				}
				xOffset = 0;
				yOffset += bitmap.PixelHeight;
			}

			canvas.Freeze();
			return canvas;
		}

		public static Task<BitmapSource> TileAsync( BitmapSource bitmap, int rowsCount, int columnsCount ) {
			// An unfrozen bitmap can't be read from another thread, so a frozen copy goes to the
			// worker; bitmaps that are already frozen or can't be frozen pass through as they are.
			BitmapSource source = !bitmap.IsFrozen && bitmap.CanFreeze ? (BitmapSource)bitmap.GetAsFrozen() : bitmap;
			return Task.Run( () => Tile( source, rowsCount, columnsCount ) );
		}
	}
}
