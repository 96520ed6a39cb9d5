using Connecter.IO;

namespace Connecter.Components.PdfCatalogueGenerator
{
    /// <summary>
    /// Configuration object used to determine how the device info PDF catalogue
    /// will be generated.
    /// </summary>
    public class PdfGenerationConfiguration
    {
        /// <summary>
        /// The path where the created PDF catalogue file will be stored. 
        /// </summary>
        public FilePath PdfFilePath { get; private set; }

        /// <summary>
        /// The name of the created catalogue.
        /// </summary>
        public string CatalogueName { get; set; }

        /// <summary>
        /// Specifies whether the name of each document in the catalogue will be included next
        /// to the document in the main page or not.
        /// </summary>
        public bool ShowFileNames { get; set; }

        /// <summary>
        /// Determines if the name of each file will be replaced by a number
        /// and instead of showing the name beside the icon, the number will be shown.
        /// If names are not enabled, the number replacement setting will be ignored.
        /// </summary>
        public bool ReplaceFileNamesWithNumbers { get; set; }

        /// <summary>
        /// Determines if the document catalogue will show the full size of the given file
        /// when it shows a preview of it. If this is set to false, then the created files 
        /// will be smaller but the images may have a lower resolution.
        /// </summary>
        public bool ExportFullSizeImages { get; set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <param name="pdfFilePath">The path where the created PDF catalogue file will be stored.</param>
        public PdfGenerationConfiguration ( FilePath pdfFilePath )
        {
            // The output path is fixed at construction and cannot be set afterwards. All other
            // options keep their default values (false or null) until set.
            PdfFilePath = pdfFilePath;
        }
    }
}
