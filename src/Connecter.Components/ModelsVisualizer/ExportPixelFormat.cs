/*
 * Explicit values 1 and 4 mean default(ExportPixelFormat), which is 0, names no member.
 */
using System.ComponentModel;

namespace Connecter.Components.ModelsVisualizer
{
    internal enum ExportPixelFormat
    {
        [Description("8 bpp")]
        RGBA8 = 1,
        [Description("16 bpp")]
        RGBA16 = 4
    }
}
