/*
 * Defines preview size, reader priority and native-preview load options; in each enum the first
 * member is the zero default.
 */
namespace Connecter.Model
{
    public enum PreviewSize
    {
        Thumbnail,
        FullSize
    }

    public enum PreviewReaderPriority
    {
        Low,
        Normal,
        High
    }

    public enum NativePreviewLoadOptions
    {
        DoNotInitialize = 0,
        Initialize = 1
    }
}
