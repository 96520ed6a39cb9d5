/*
 * Formats a byte count as readable size text in the library's decimal suffix mode.
 */
namespace Connecter
{
	using sybelio.IO;

	public static class FileAttributesFormatter
	{
		public static string FormatFileSize(long size)
		{
			return size.GetSizeReadable(sybelio.IO.SuffixMode.Decimal);
		}
	}
}
