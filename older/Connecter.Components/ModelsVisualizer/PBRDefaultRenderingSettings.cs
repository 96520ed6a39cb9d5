/*
 * Shared PBR rendering defaults: a fixed dark grey background colour and an HDR file path
 * assignable at run time.
 */
using sybelio.Diagnostics;
using System.Windows.Media;
using Connecter.IO;
using Connecter.Model;
namespace Connecter.Model.ModelsVisualizer
{
    internal static class PBRDefaultRenderingSettings
    {
        public static readonly Color BackgroundColor = Color.FromRgb(36, 36, 36);
        public static FilePath HDRFilePath;
    }
}
