/*
 * Image save formats; each one except None carries its file extension text in a Description
 * attribute, e.g. Jpeg has jpg.
 */
using System.ComponentModel;

namespace Connecter
{
    public enum BitmapSourceSaveFormat
    {
        None,
        [Description("bmp")]
        Bmp,
        [Description ("gif")]
        Gif,
        [Description ("jpg")]
        Jpeg,
        [Description ("png")]
        Png,
        [Description ("tiff")]
        Tiff
    }
}
