/*
 * Turns an item, path, file name or extension into an upper-case format label without the leading
 * dot. For items, it adds the version stored in the file format data when the item is a MAX or
 * Revit file. Every other case uses the extension alone.
 */
using System;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.ViewModels.Items
{
	public static class ItemInfoFormatter
	{
		/// <summary>
		/// Example: for extension .abc and a stored version of 5, a Revit-supported item gives "ABC
		/// 5" and a MAX item gives "MAX 5". Without a stored version, both fall back to "ABC".
		/// </summary>
		public static String GetFileFormat(IBaseItem item)
		{
			if (item.IsMaxFile())
			{
				String MaxVersion = null;

				if (item.FileFormatData.TryGetPropertyValue(MaxFileFormatDataProperties.MaxVersion,
					out MaxVersion))
				{
					return "MAX " + MaxVersion;
				}
				else
				{
					return item.Extension.Value.TrimStart('.').ToUpper();
				}
			}
			else if (item.IsSupportedByRevit())
			{
				String RevitVersion = null;

				if (item.FileFormatData.TryGetPropertyValue(RevitFileFormatDataProperties.RevitVersion,
					out RevitVersion))
				{
					return item.Extension.Value.TrimStart('.').ToUpper() + " " + RevitVersion;
				}
				else
				{
					return item.Extension.Value.TrimStart('.').ToUpper();
				}
			}

			return item.Extension.Value.TrimStart('.').ToUpper();
		}

		public static String GetFileFormat(FilePath filePath)
		{
			return GetFileFormat(filePath.FileExtension);
		}

		public static String GetFileFormat(FileName fileName)
		{
			return GetFileFormat(fileName.Extension);
		}

		public static String GetFileFormat(FileExtension extension)
		{
			return extension.ValueWithoutDot.ToUpper();
		}

		public static String FormatPreviewsCountLabel( IBaseItem item )
		{
			// Counts the previews beyond the first: 3 previews give "+2", while 0 or 1 give an
			// empty string.
			if ( item.ImagePreviewsCount >= 2 )
			{
				return String.Format("+{0}", item.ImagePreviewsCount - 1);
			}

			return String.Empty;
		}
	}
}
