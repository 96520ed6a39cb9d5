using Connecter.Components.Properties;
using Connecter.Model;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;

namespace Connecter.Components.PdfCatalogueGenerator
{
    /// <summary>
    /// All lengths are in PDF points. RowCountWithoutFileName must agree with the seven rows set in
    /// GeneratePdfCatalogueAction, whose cell height divides by it with six gaps. ItemBatchSize is
    /// how many previews are fetched at once.
    /// </summary>
    static class PdfCatalogueSettings
    {
        // Item batching size when fetching preview images
        public const int ItemBatchSize = 10;

        // Page/Document margins
        public const double PageMargin = 30.0f;

        // Margin between thumbs
        public const double ThumbsMargin = 20.0f;

        // Row count when item names are ignored
        public const int RowCountWithoutFileName = 7;

        // Item name font size
        public const double ItemNameFontSize = 7;

        // Catalogue name font size
        public const double CatalogueNameFontSize = 20;

        // Default font
        public const string DefaultFontName = "Times New Roman";

        // Default item preview  images
        public static readonly IReadOnlyDictionary<ItemTypeID, PdfSharp.Drawing.XImage> DefaultImages;

        // Default preview image for files without preview.
        public static readonly PdfSharp.Drawing.XImage DefaultOtherFilePreview;

        /// <summary>
        /// Turns a Bitmap to a PDF Image
        /// </summary>
        static PdfSharp.Drawing.XImage CreateXImage(System.Drawing.Bitmap bitmap)
        {
            PdfSharp.Drawing.XImage result = null;

            using (MemoryStream fileStream = new MemoryStream())
            {
                bitmap.Save(fileStream, ImageFormat.Png);
                result = PdfSharp.Drawing.XImage.FromStream(fileStream);
            }

            return result;
        }

        /// <summary>
        /// Runs once per process. The stock pictures are shared by every catalogue, so drawing code
        /// must not dispose them.
        /// </summary>
        static PdfCatalogueSettings()
        {
            var defaultImagesDictionnary = new Dictionary<ItemTypeID, PdfSharp.Drawing.XImage>();

            DefaultOtherFilePreview = CreateXImage(Resources.OtherFileDefaultPreview);

            defaultImagesDictionnary.Add(ItemTypeID.Model, CreateXImage(Resources.ModelFileDefaultPreview));
            defaultImagesDictionnary.Add(ItemTypeID.Material, CreateXImage(Resources.MatFileDefaultPreview));
            defaultImagesDictionnary.Add(ItemTypeID.Image, CreateXImage(Resources.ImgFileDefaultPreview));
            defaultImagesDictionnary.Add(ItemTypeID.Video, CreateXImage(Resources.DefaultVideoPreview));

            // Other reuses the fallback instance. Types missing from the dictionary also get it
            // through GetDefaultimage.
            defaultImagesDictionnary.Add(ItemTypeID.Other, DefaultOtherFilePreview);

            DefaultImages = defaultImagesDictionnary;
        }
    }
}
