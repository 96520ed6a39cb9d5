/*
 * Built-in PBR fallbacks: a dark grey background and a static HDR path that is used when no custom
 * file is set.
 */
using Connecter.IO;
using System.Windows.Media;

namespace Connecter.Components.ModelsVisualizer
{
    internal static class PBRDefaultRenderingSettings
    {
        #region Const fields

        public static readonly Color BackgroundColor = Color.FromRgb(36, 36, 36);
        public static FilePath HDRFilePath;

        #endregion
    }
}
