/*
 * Holds catalogue constants and builds, once on first use through the static constructor, one
 * default preview image per item type from embedded bitmaps.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Connecter.Components.Properties;
using Connecter.Model;
using PdfSharp.Drawing;

namespace Connecter.Components.PdfCatalogueGenerator
{
	internal static class PdfCatalogueSettings
	{
		/// <summary>
		/// Number of items whose previews are fetched concurrently before they are drawn.
		/// </summary>
		public const int ItemBatchSize = 10;

		public const double PageMargin = 30;

		public const double ThumbsMargin = 20;

		public const int RowCountWithoutFileName = 7;

		public const double ItemNameFontSize = 7;

		public const double CatalogueNameFontSize = 20;

		public const string DefaultFontName = "Times New Roman";

		/// <summary>
		/// Keyed by resolved item type; looking up any other type throws.
		/// </summary>
		public static readonly IReadOnlyDictionary<ItemTypeID, XImage> DefaultImages;

		/// <summary>
		/// Converts a GDI+ bitmap to an XImage by writing it as PNG into memory.
		/// </summary>
		private static XImage CreateXImage(Bitmap bitmap)
		{
			XImage image = null;
			using (var stream = new MemoryStream())
			{
				bitmap.Save(stream, ImageFormat.Png);
				image = XImage.FromStream(stream);
			}
			return image;
		}

		static PdfCatalogueSettings()
		{
			DefaultImages = new Dictionary<ItemTypeID, XImage>
			{
				{ ItemTypeID.Model3d, CreateXImage(Resources.ModelFileDefaultPreview) },
				{ ItemTypeID.Material, CreateXImage(Resources.MatFileDefaultPreview) },
				{ ItemTypeID.Image, CreateXImage(Resources.ImgFileDefaultPreview) },
				{ ItemTypeID.Other, CreateXImage(Resources.OtherFileDefaultPreview) }
			};
		}
	}
}
