/*
 * Connects the stored PBR settings to a ModelRenderingSettings object and loads the HDR
 * environment image. Initialize must run before LoadSettings or SaveSettings, because both
 * dereference the object it stores. Reading the HDR image first resolves the path: the stored
 * custom path when that file exists, otherwise the default path.
 */
using Connecter.Common;
using Connecter.IO;
using Sybelio.FileFormats.Images.HDR;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;

namespace Connecter.Components.ModelsVisualizer
{
    internal class PBRRenderingSettingsManager
    {
        #region Fields

        private PBRRenderingSettingsProvider mSettingsProvider;
        private ModelRenderingSettings mModelRenderingSettings;

        #endregion

        #region Constructors

        public PBRRenderingSettingsManager(IModelVisualizerSettingsProvider settingsProvider)
        {
            mSettingsProvider = new PBRRenderingSettingsProvider(settingsProvider);
        }

        #endregion

        #region Public methods

        public void Initialize(ModelRenderingSettings modelRenderingSettings)
        {
            mModelRenderingSettings = modelRenderingSettings;
        }

        /// <summary>
        /// Replaces the background colour every time, using the default when none is stored, but
        /// changes the FOV only when one is stored.
        /// </summary>
        public void LoadSettings()
        {
            PBRRenderingSettings settings = mSettingsProvider.GetSettings();

            Color? backgroundColor = settings.BackgroundColor;
            mModelRenderingSettings.BackgroundColor = (backgroundColor == null) ?
                PBRDefaultRenderingSettings.BackgroundColor : backgroundColor.Value;

            float? cameraFOV = settings.CameraFOV;
            if (cameraFOV != null)
            {
                mModelRenderingSettings.CameraFOV = cameraFOV.Value;
            }
        }

        /// <summary>
        /// Each property setter reads and writes the whole parameter set on its own, so this saves
        /// twice.
        /// </summary>
        public void SaveSettings()
        {
            mSettingsProvider.CameraFOV = mModelRenderingSettings.CameraFOV;
            mSettingsProvider.BackgroundColor = mModelRenderingSettings.BackgroundColor;
        }

        public HDRData ReadHDR()
        {
            FilePath hdrFilePath = GetHDRFilePath();

            HDRReadPixelsResult hdrResult = new HDRFileReader().ReadPixels(hdrFilePath.FullPath);
            return new HDRData(hdrResult.Width, hdrResult.Height, hdrResult.Pixels);
        }

        /// <summary>
        /// Same as ReadHDR, but the file is read on a thread pool thread through Task.Run and the
        /// result is built after the await.
        /// </summary>
        public async Task<HDRData> ReadHDRAsync()
        {
            FilePath hdrFilePath = GetHDRFilePath();

            HDRReadPixelsResult hdrResult = await 
                Task.Run(() => { return new HDRFileReader().ReadPixels(hdrFilePath.FullPath); });

            return new HDRData(hdrResult.Width, hdrResult.Height, hdrResult.Pixels);
        }

        #endregion

        #region Private methods

        private FilePath GetHDRFilePath()
        {
            FilePath hdrFilePath = mSettingsProvider.CustomHDRFilePath;
            // An empty path and a path whose file is missing both fall back to the default.
            if ((hdrFilePath.IsNullOrEmpty()) || (!File.Exists(hdrFilePath.FullPath)))
            {
                hdrFilePath = PBRDefaultRenderingSettings.HDRFilePath;
            }

            return hdrFilePath;
        }

        #endregion
    }
}
