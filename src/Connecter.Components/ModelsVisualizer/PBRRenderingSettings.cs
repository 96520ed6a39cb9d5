/*
 * A snapshot of stored PBR settings, where a null value means the setting was never stored.
 */
using Connecter.IO;
using System.Windows.Media;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBRRenderingSettings
    {
        #region Properties

        public float? CameraFOV
        {
            get;
            set;
        }

        public Color? BackgroundColor
        {
            get;
            set;
        }
        
        /// <summary>
        /// FilePath.Empty when no custom path is stored.
        /// </summary>
        public FilePath CustomHDRFilePath
        {
            get;
            set;
        }

        #endregion
    }
}
