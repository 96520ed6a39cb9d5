/*
 * Names the four thumbnail sizes a reader can be asked for, from Small to ExtraLarge.
 */
namespace Sybelio.FileFormats.Thumbnails
{
    public enum ThumbnailSize
    {
        Small,
        Medium,
        Large,
        ExtraLarge
    }
}
