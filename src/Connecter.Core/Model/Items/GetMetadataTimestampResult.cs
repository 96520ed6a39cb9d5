/*
 * Carries a metadata timestamp together with a thumbnail location. Empty sets both to null.
 * HasTimestamp checks only the timestamp, so a result can hold a thumbnail location without one.
 */
using Connecter.Model;
using Connecter.Common;

namespace Connecter.Model.Items
{
    public class GetMetadataTimestampResult
    {
        public static GetMetadataTimestampResult Empty()
        {
            return new GetMetadataTimestampResult(null, null);
        }

        public AssetMetadataTimestamp Timestamp { get; private set; }
        public string ThumbnailLocation { get; private set; }

        public bool HasTimestamp => Timestamp != null;

        public GetMetadataTimestampResult(AssetMetadataTimestamp timestamp, string thumbnailLocation)
        {
            Timestamp = timestamp;
            ThumbnailLocation = thumbnailLocation;
        }
    }
}
