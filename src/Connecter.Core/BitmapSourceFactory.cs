/*
 * Builds frozen WPF BitmapSource images from encoded streams or byte arrays, from raw pixel
 * buffers in several RGBA layouts, and from System.Drawing bitmaps. It also builds writable
 * bitmaps filled with one color. Decoding methods set their options and OnLoad caching before
 * EndInit, then freeze the image so it no longer depends on its source and can cross threads. Raw
 * pixel methods pass a fixed 96 DPI and a stride from MediaExtensions.GetStride to
 * BitmapSource.Create. Solid-color bitmaps take their buffer from GetSameColorPixels, which fills
 * channels as bytes, ushorts or floats according to the format's channel width and packs the
 * result into one byte array.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using sybelio.Presentation.WPF.Media;

namespace Connecter {
	public static class BitmapSourceFactory {
		/// <summary>
		/// OnLoad caching makes EndInit read the whole stream, so the caller keeps ownership of the
		/// stream and may close it once this returns; the stream is not disposed here.
		/// </summary>
		public static BitmapSource FromStream( Stream stream ) {
			BitmapImage bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.StreamSource = stream;
			// PreservePixelFormat keeps the encoded pixel format instead of letting WPF choose
			// one, and IgnoreColorProfile skips any embedded color profile; both must be set
			// before EndInit.
			bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
			bitmap.CacheOption = BitmapCacheOption.OnLoad;
			bitmap.EndInit();
			bitmap.Freeze();

			return bitmap;
		}

		public static BitmapSource FromBytes( byte[] imageBytes ) {
			var bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.CreateOptions = BitmapCreateOptions.PreservePixelFormat | BitmapCreateOptions.IgnoreColorProfile;
			bitmap.CacheOption = BitmapCacheOption.OnLoad;
			// Disposing the stream right after EndInit is only valid because OnLoad made EndInit
			// read all the data; with on-demand caching the image would later read from a closed
			// stream.
			using( var memoryStream = new MemoryStream( imageBytes ) ) {
				bitmap.StreamSource = memoryStream;
				bitmap.EndInit();
			}
			bitmap.Freeze();
			return bitmap;
		}

		/// <summary>
		/// Decodes on a thread-pool thread; the result is frozen, so the awaiting UI thread can use
		/// it.
		/// </summary>
		public static Task<BitmapSource> FromBytesAsync( byte[] imageBytes ) {
			return Task.Run( () => FromBytes( imageBytes ) );
		}

		/// <summary>
		/// Friendly method for converting Drawing.Bitmap objects
		/// to WPF compatible BitmapSource instances
		/// </summary>
		/// <param name="source"></param>
		/// <returns></returns>
		public static BitmapSource ToBitmapSource( Bitmap source ) {
			return BitmapUtil.ToBitmapSource( source );
		}

		/// <summary>
		/// pixels must hold at least stride × height bytes for this format and width, or
		/// BitmapSource.Create throws.
		/// </summary>
		public static BitmapSource FromPixels( byte[] pixels, int width, int height, PixelFormat pixelFormat ) {
			BitmapSource image = BitmapSource.Create( width, height, 96d, 96d, pixelFormat, null, pixels, MediaExtensions.GetStride( pixelFormat, width ) );
			// Freezing makes the image read-only and usable from threads other than the one that
			// created it.
			image.Freeze();
			return image;
		}

		/// <summary>
		/// Expects four bytes per pixel in R, G, B, A order and reorders them into Bgra32; for
		/// example 10, 20, 30, 255 becomes 30, 20, 10, 255. rgbaPixels needs at least width ×
		/// height × 4 bytes, or the loop indexes past its end.
		/// </summary>
		public static BitmapSource FromRgba8bppPixels( byte[] rgbaPixels, int width, int height ) {
			int rgbPixelIndex = 0;
			var bgraPixels = new byte[rgbaPixels.Length];

			for( int i = 0; i < width * height; i++ ) {
				//Convert RGB to BGR
				bgraPixels[rgbPixelIndex] = rgbaPixels[rgbPixelIndex + 2];
				bgraPixels[rgbPixelIndex + 1] = rgbaPixels[rgbPixelIndex + 1];
				bgraPixels[rgbPixelIndex + 2] = rgbaPixels[rgbPixelIndex];
				//Alpha
				bgraPixels[rgbPixelIndex + 3] = rgbaPixels[rgbPixelIndex + 3];

				//Move to next pixel
				rgbPixelIndex += 4;
			}

			BitmapSource image = BitmapSource.Create( width, height, 96d, 96d, System.Windows.Media.PixelFormats.Bgra32, null, bgraPixels, MediaExtensions.GetStride( System.Windows.Media.PixelFormats.Bgra32, width ) );
			image.Freeze();
			return image;
		}

		/// <summary>
		/// The bytes go to WPF as Rgba64 without reordering, so they must already be 8 bytes per
		/// pixel: four 16-bit channels in R, G, B, A order.
		/// </summary>
		public static BitmapSource FromRgba16bppPixels( byte[] rgbaPixels, int width, int height ) {
			BitmapSource image = BitmapSource.Create( width, height, 96d, 96d, System.Windows.Media.PixelFormats.Rgba64, null, rgbaPixels, MediaExtensions.GetStride( System.Windows.Media.PixelFormats.Rgba64, width ) );
			image.Freeze();
			return image;
		}

		/// <summary>
		/// Same as FromRgba16bppPixels but for Rgba128Float, which uses 16 bytes per pixel: four
		/// 32-bit floats in R, G, B, A order.
		/// </summary>
		public static BitmapSource FromRgba32FloatBppPixels( byte[] rgbaPixels, int width, int height ) {
			BitmapSource image = BitmapSource.Create( width, height, 96d, 96d, System.Windows.Media.PixelFormats.Rgba128Float, null, rgbaPixels, MediaExtensions.GetStride( System.Windows.Media.PixelFormats.Rgba128Float, width ) );
			image.Freeze();
			return image;
		}

		public static WriteableBitmap CreateWithSolidColor( int uniformSize, PixelFormat pixelFormat, byte pixelColor ) {
			return CreateWithSolidColor( uniformSize, uniformSize, pixelFormat, pixelColor );
		}

		/// <summary>
		/// The bitmap is left unfrozen so callers can keep writing into it; pixelColor goes to the
		/// color channels and alpha, where present, is fully opaque.
		/// </summary>
		public static WriteableBitmap CreateWithSolidColor( int width, int height, PixelFormat pixelFormat, byte pixelColor ) {
			var bitmap = new WriteableBitmap( width, height, DefaultDPI, DefaultDPI, pixelFormat, null );
			bitmap.WritePixels( new System.Windows.Int32Rect( 0, 0, width, height ), GetSameColorPixels( width, height, pixelFormat, pixelColor ), MediaExtensions.GetStride( pixelFormat, width ), 0 );
			return bitmap;
		}

		#region Private

		/// <param name="pixelColor">Must be between 0 and 255</param>
		static byte[] GetSameColorPixels( int width, int height, PixelFormat pixelFormat, byte pixelColor ) {
			int pixelsCount = width * height;
			var pixelsArray = new byte[pixelsCount * pixelFormat.BytesPerPixel()];
			var bytesPerChannel = pixelFormat.BytesPerChannel();

			// One-byte channels are filled directly: alpha formats go through FillPixelArray with
			// 255 as alpha, and formats without alpha set every byte to pixelColor.
			if( bytesPerChannel == 1 ) {
				if( pixelFormat.HasAlpha() ) {
					pixelsArray.FillPixelArray( pixelFormat, pixelsCount, pixelColor, 255 );
				} else {
					pixelsArray.Fill( pixelColor );
				}
			} else if( bytesPerChannel == 2 ) {
				// Two-byte channels are built in a ushort buffer holding the scaled value, with
				// ushort.MaxValue as alpha; a pixelColor of 128 becomes 32896. BlockCopy then
				// copies exactly pixelsArray.Length bytes in machine byte order.
				var pixelsArrayUshort = new ushort[pixelsCount * pixelFormat.ChannelsCount() * 2];
				if( pixelFormat.HasAlpha() ) {
					pixelsArrayUshort.FillPixelArray( pixelFormat, pixelsCount, GetUshorPixelValue( pixelColor ), ushort.MaxValue );
				} else {
					pixelsArrayUshort.Fill( GetUshorPixelValue( pixelColor ) );
				}
				Buffer.BlockCopy( pixelsArrayUshort, 0, pixelsArray, 0, pixelsArray.Length );
			} else if( bytesPerChannel == 4 ) {
				// Four-byte channels follow the same pattern, using GetFloatPixelValue and an
				// alpha of 1.0f.
				var pixelsArrayFloat = new float[pixelsCount * pixelFormat.ChannelsCount() * 4];
				if( pixelFormat.HasAlpha() ) {
					pixelsArrayFloat.FillPixelArray( pixelFormat, pixelsCount, GetFloatPixelValue( pixelColor ), 1.0f );
				} else {
					pixelsArrayFloat.Fill( GetFloatPixelValue( pixelColor ) );
				}
				Buffer.BlockCopy( pixelsArrayFloat, 0, pixelsArray, 0, pixelsArray.Length );
			}

			// For a channel width other than 1, 2 or 4 bytes nothing is filled, and the array
			// stays all zeros.
			return pixelsArray;
		}

		/// <param name="value">Must be between 0 and 255</param>
		static ushort GetUshorPixelValue( byte value ) {
			// value × 257 is at most 65535, so the cast never truncates; the zero branch returns
			// what the multiplication would give anyway.
			if( value == 0 )
				return 0;
			// Maps linearly onto the full 16-bit range: 255 gives 65535, 128 gives 32896, 100
			// gives 25700.
			return (ushort)( value * 257 );
		}

		/// <param name="value">Must be between 0 and 255</param>
		static float GetFloatPixelValue( byte value ) {
			return Media.ColorSpaceConverter.ToFloatColorValue( value );
		}
		#endregion

		/// <summary>
		/// Used when creating WriteableBitmaps; the other methods pass the same 96 DPI as a
		/// literal.
		/// </summary>
		const int DefaultDPI = 96;
	}
}
