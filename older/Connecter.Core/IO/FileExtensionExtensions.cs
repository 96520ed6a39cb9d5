/*
 * Tests a file extension against fixed extensions, each written with its leading dot, through
 * extension methods on raw strings and on FileExtension values. Each method checks exactly one
 * spelling. Callers that accept both .jpg and .jpeg, .tif and .tiff, or .hdr and .hdri must
 * therefore call both tests.
 */
namespace Connecter.IO
{
	public static class FileExtensionExtensions
	{
		/// <summary>
		/// String overloads compare ordinally and ignore case, so ".MAX" matches but "max" without
		/// the dot does not. A null ext returns false, because string.Equals accepts null on either
		/// side.
		/// </summary>
		public static bool IsMax(this string ext) { return string.Equals(".max", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsJPG(this string ext) { return string.Equals(".jpg", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsJPEG(this string ext) { return string.Equals(".jpeg", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsPNG(this string ext) { return string.Equals(".png", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsBMP(this string ext) { return string.Equals(".bmp", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsTGA(this string ext) { return string.Equals(".tga", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsPSD(this string ext) { return string.Equals(".psd", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsHDR(this string ext) { return string.Equals(".hdr", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsHDRI(this string ext) { return string.Equals(".hdri", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsEXR(this string ext) { return string.Equals(".exr", ext, System.StringComparison.OrdinalIgnoreCase); }
		/// <summary>
		/// IsTIF(".tiff") is false and IsTIFF(".tif") is false, since each test matches its own
		/// literal exactly.
		/// </summary>
		public static bool IsTIF(this string ext) { return string.Equals(".tif", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsTIFF(this string ext) { return string.Equals(".tiff", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsSBS(this string ext) { return string.Equals(".sbs", ext, System.StringComparison.OrdinalIgnoreCase); }
		public static bool IsSBSAR(this string ext) { return string.Equals(".sbsar", ext, System.StringComparison.OrdinalIgnoreCase); }

		/// <summary>
		/// FileExtension overloads pass the dotted literal to FileExtension.Equals(string), so
		/// their case handling follows that method. Calling one on a null FileExtension throws
		/// NullReferenceException, whereas the string overloads return false for null.
		/// </summary>
		public static bool IsJPG(this FileExtension ext) { return ext.Equals(".jpg"); }
		public static bool IsJPEG(this FileExtension ext) { return ext.Equals(".jpeg"); }
		public static bool IsPNG(this FileExtension ext) { return ext.Equals(".png"); }
		public static bool IsBMP(this FileExtension ext) { return ext.Equals(".bmp"); }
		public static bool IsTGA(this FileExtension ext) { return ext.Equals(".tga"); }
		public static bool IsPSD(this FileExtension ext) { return ext.Equals(".psd"); }
		public static bool IsMax(this FileExtension ext) { return ext.Equals(".max"); }
		/// <summary>
		/// The Blend, C4D, DAE, GIF and Zip tests have no string overload, so they need a
		/// FileExtension value.
		/// </summary>
		public static bool IsBlend(this FileExtension ext) { return ext.Equals(".blend"); }
		public static bool IsC4D(this FileExtension ext) { return ext.Equals(".c4d"); }
		public static bool IsDAE(this FileExtension ext) { return ext.Equals(".dae"); }
		public static bool IsGIF(this FileExtension ext) { return ext.Equals(".gif"); }
		public static bool IsHDR(this FileExtension ext) { return ext.Equals(".hdr"); }
		public static bool IsHDRI(this FileExtension ext) { return ext.Equals(".hdri"); }
		public static bool IsEXR(this FileExtension ext) { return ext.Equals(".exr"); }
		public static bool IsSBS(this FileExtension ext) { return ext.Equals(".sbs"); }
		public static bool IsSBSAR(this FileExtension ext) { return ext.Equals(".sbsar"); }
		public static bool IsTIF(this FileExtension ext) { return ext.Equals(".tif"); }
		public static bool IsTIFF(this FileExtension ext) { return ext.Equals(".tiff"); }
		public static bool IsZip(this FileExtension ext) { return ext.Equals(".zip"); }
	}
}
