/*
 * Bundles the inputs for harvesting metadata from one stream: the content, where it came from, its
 * file extension, a thumbnail location, whether previews are wanted, and a cancellation token.
 * Properties have private setters, so values are fixed once constructed.
 */
using Connecter.IO;
using System.IO;
using System.Threading;

namespace Connecter.Teamwork.MetadataHervester
{
    internal class HarvestMetadataFromStreamActionParams
    {
        public Stream Stream { get; private set; }
        public MetadataFileContentSource ContentSource { get; private set; }
        public FileExtension FileExtension { get; private set; }
        public string ThumbnailLocation { get; private set; }
        public bool IncludePreviews { get; private set; }
        public CancellationToken Cancellation { get; private set; }

        /// <summary>
        /// Each argument is stored exactly as passed, with no null or range checks, so a null
        /// stream or thumbnail location reaches the consumer unchanged.
        /// </summary>
        public HarvestMetadataFromStreamActionParams(
            Stream stream,
            MetadataFileContentSource contentSource,
            FileExtension fileExtension, 
            string thumbnailLocation,
            bool includePreviews,
            CancellationToken cancellation)
        {
            Stream = stream;
            FileExtension = fileExtension;
            Cancellation = cancellation;
            ContentSource = contentSource;
            ThumbnailLocation = thumbnailLocation;
            IncludePreviews = includePreviews;
        }
    }
}
