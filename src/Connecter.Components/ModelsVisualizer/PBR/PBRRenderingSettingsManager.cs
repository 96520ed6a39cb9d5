/*
 * Loads, saves and resolves PBR rendering settings kept in a parameter set identified by a GUID.
 * Initialize must run first, because GetHDRFilePath, LoadSettings, SaveSettings and Dispose all
 * read the settings object it stores. LoadSettings registers or syncs the active parameter set
 * with the settings provider, and Dispose unregisters it under the same GUID.
 */
using System;
using System.Windows.Media;
using sybelio.IO;
using Connecter.IO;

namespace Connecter.Components.ModelsVisualizer.PBR
{
    internal class PBRRenderingSettingsManager : IDisposable
    {
        private readonly IFileSystem mFileSystem;
        private readonly IModelVisualizerSettingsProvider mModelRenderingSettingsProvider;
        /// <summary>
        /// Applied only when loading the stored parameter set fails.
        /// </summary>
        private readonly Color mDefaultBackgroundColor;

        public Guid RenderingSettingsParamSetGuid { get; private set; }
        private ModelRenderingSettings mModelRenderingSettings;

        public PBRRenderingSettingsManager(IFileSystem fileSystem, IModelVisualizerSettingsProvider settingsProvider, Guid renderingSettingsParamSetGuid, Color defaultBackgroundColor)
        {
            mFileSystem = fileSystem;
            mModelRenderingSettingsProvider = settingsProvider;
            RenderingSettingsParamSetGuid = renderingSettingsParamSetGuid;
            mDefaultBackgroundColor = defaultBackgroundColor;
        }

        public void Initialize(ModelRenderingSettings modelRenderingSettings)
        {
            mModelRenderingSettings = modelRenderingSettings;
        }

        public FilePath GetHDRFilePath()
        {
            FilePath hdrFilePath = null;
            // Built-in environments map through PBRDefaultRenderingSettings, and custom ones read
            // their path from the settings. Any other environment type leaves the path null.
            switch (ModelRenderingSettingsParams.EnvironmentType(mModelRenderingSettings))
            {
                case EnvironmentType.BuildIn:
                    var buildInEnvironmentType = ModelRenderingSettingsParams.BuildInEnvironmentType(mModelRenderingSettings);
                    hdrFilePath = PBRDefaultRenderingSettings.GetEnvironmentMapFilePath(buildInEnvironmentType);
                    break;
                case EnvironmentType.Custom:
                    hdrFilePath = ModelRenderingSettingsParams.CustomEnvironmentMapFilePath(mModelRenderingSettings);
                    break;
            }

            // A null, empty or missing file falls back to the studio map, so callers always get
            // that default rather than null, as long as the studio path is set.
            if (hdrFilePath.IsNullOrEmpty() || !mFileSystem.FileExists(hdrFilePath))
                hdrFilePath = PBRDefaultRenderingSettings.StudioEnvironmentMapFilePath;

            return hdrFilePath;
        }

        public void LoadSettings()
        {
            // When loading fails, only the background color is reset. The other parameters keep
            // the values they already had.
            if (!mModelRenderingSettingsProvider.LoadSettingsInParamSet(RenderingSettingsParamSetGuid, mModelRenderingSettings.Parameters))
            {
                ModelRenderingSettingsParams.SetBackgroundColor(mModelRenderingSettings, mDefaultBackgroundColor);
            }

            // Runs whether or not loading succeeded, so the provider always tracks this parameter
            // set.
            mModelRenderingSettingsProvider.RegisterOrSyncActiveParamSet(RenderingSettingsParamSetGuid, mModelRenderingSettings.Parameters);
        }

        public void SaveSettings()
        {
            SaveSettingsFromParamSet(mModelRenderingSettings.Parameters);
        }

        private void SaveSettingsFromParamSet(IParameterSet parameterSet)
        {
            mModelRenderingSettingsProvider.SaveParameterSet(RenderingSettingsParamSetGuid, parameterSet);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            // Calling this before Initialize leaves mModelRenderingSettings null, and reading its
            // Parameters throws.
            mModelRenderingSettingsProvider.UnregisterActiveParamSet(RenderingSettingsParamSetGuid, mModelRenderingSettings.Parameters);
        }
    }
}
