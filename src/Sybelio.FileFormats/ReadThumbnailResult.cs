/*
 * Wraps a thumbnail that may be absent, where a null bitmap means no thumbnail and HasThumbnail
 * tests exactly that. The non-generic class's factory methods let the compiler infer the bitmap
 * type, while the generic class also keeps one shared empty result per bitmap type.
 */
namespace Sybelio.FileFormats
{
    public static class ReadThumbnailResult
    {
        public static ReadThumbnailResult<TBitmap> WithoutThumbnail<TBitmap>()
            where TBitmap : class
        {
            // Builds a new empty result on each call rather than returning the shared
            // WithoutThumbnail instance.
            return new ReadThumbnailResult<TBitmap>(null);
        }

        public static ReadThumbnailResult<TBitmap> WithBitmap<TBitmap>(TBitmap thumbnail)
            where TBitmap : class
        {
            return new ReadThumbnailResult<TBitmap>(thumbnail);
        }
    }

    public class ReadThumbnailResult<TBitmap>
        where TBitmap : class
    {
        /// <summary>
        /// Static, so every user of the same TBitmap gets this one instance, and it stays empty
        /// because Thumbnail's setter is private.
        /// </summary>
        public readonly static ReadThumbnailResult<TBitmap> WithoutThumbnail = new ReadThumbnailResult<TBitmap>(null);

        public static ReadThumbnailResult<TBitmap> WithBitmap(TBitmap thumbnail)
        {
            return new ReadThumbnailResult<TBitmap>(thumbnail);
        }

        public bool HasThumbnail
        {
            get { return Thumbnail != null; }
        }

        public TBitmap Thumbnail { get; private set; }

        public ReadThumbnailResult(TBitmap thumbnail)
        {
            Thumbnail = thumbnail;
        }
    }
}
