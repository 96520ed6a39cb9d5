using System;
using Newtonsoft.Json;

namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    /// <summary>
    /// What is stored beside an uploaded preview image (metadata.json): the hash of the image
    /// file's content and when the file was last changed, so a later sync can tell whether the
    /// image has to be sent again.
    /// </summary>
    internal class ImageMetadata
    {
        public static readonly ImageMetadata Empty = new ImageMetadata(string.Empty, DateTime.MinValue);

        public string Hash { get; private set; }
        public DateTime UpdatedAt { get; private set; }

        [JsonConstructor]
        public ImageMetadata(string hash, DateTime updatedAt)
        {
            Hash = hash;
            UpdatedAt = updatedAt;
        }

        public ImageMetadata WithUpdatedAt(DateTime updatedAt)
        {
            return new ImageMetadata(Hash, updatedAt);
        }
    }
}
