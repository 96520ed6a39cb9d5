/*
 * Declares a MEF-exported thumbnail reader that claims the .pdf extension and leaves other
 * behaviour to ThumbnailReaderBase.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Sybelio.FileFormats.Core;

namespace Sybelio.FileFormats.Pdf
{
    /// <summary>
    /// It is exported only under the IThumbnailReader contract, so imports of IPdfThumbnailReader
    /// will not find it.
    /// </summary>
    [Export(typeof (IThumbnailReader))]
    public class PdfFileReader : ThumbnailReaderBase, IPdfThumbnailReader
    {
        public override IEnumerable<string> SupportedExtensions
        {
            // The extension includes the leading dot and is lowercase; a new array is returned on
            // each call.
            get { return new[] {".pdf"};}
        }

    }
}
