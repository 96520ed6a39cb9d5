/*
 * Renders a scene for a material loaded from a file path by SBSARPbrMaterialLoader, and keeps that
 * material's metadata so its presets can be offered in the rendering settings. Either load method
 * stores the metadata. Once the scene is loaded, OnSceneLoaded publishes the preset list and
 * selects Default. A change of the Preset setting starts LoadPresetAsync, which rebuilds the
 * material from the stored metadata with the chosen preset and swaps it into the rendering helper.
 * One shared CancellationTokenSource lets a newer preset load, or disposal, cancel an earlier one.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using sybelio.Diagnostics;
using Sybelio.OpenGL.PBR;
using Sybelio.FileFormats.Substance;

namespace Connecter.Components.ModelsVisualizer
{
    internal class SBSARSceneRenderer : PBRSceneRendererBase
    {

        #region Fields

        // INSTANCE COMPONENT FIELDS
        private readonly FilePath mFilePath;
        /// <summary>
        /// Set by LoadMaterial or LoadMaterialAsync, read by OnSceneLoaded and LoadPresetAsync, and
        /// cleared in DisposeResources.
        /// </summary>
        private SBSMaterialMetadata mMaterialMetadata;
        /// <summary>
        /// Belongs to the most recent preset load and is replaced on each new one, so only the
        /// newest load holds an uncancelled token.
        /// </summary>
        private CancellationTokenSource mPresetsCancellationToken;

        #endregion


        #region Constructors

        public SBSARSceneRenderer(
            IModelVisualizerSettingsProvider settingsProvider,
            FilePath filePath,
            PbrRenderingQuality renderingQuality = PbrRenderingQuality.High)
            : base(settingsProvider, renderingQuality, true)
        {
            mFilePath = filePath;
        }

        #endregion


        // SUPERCLASS OVERRIDES
        // ====================

        #region Superclass Overrides

        protected override PbrMaterialLoadResult LoadMaterial(CancellationToken cancellation)
        {
            // We load the metadata as well, to store what presets are available
            var loader = new SBSARPbrMaterialLoader();
            var result = loader.Load(mFilePath, mSceneSettings.SBSOutputSize, SBSImageGenerationOptions.GenerateThumbnails, cancellation);
            mMaterialMetadata = result.SBSMaterialMetadata;
            return result;
        }

        protected override async Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation)
        {
            var loader = new SBSARPbrMaterialLoader();
            var result = await loader.LoadAsync(mFilePath, mSceneSettings.SBSOutputSize, SBSImageGenerationOptions.GenerateThumbnails, cancellation);
            mMaterialMetadata = result.SBSMaterialMetadata;
            return result;
        }

        protected override void OnSceneLoaded()
        {
            base.OnSceneLoaded();
            // Relies on a load method having set the metadata first; when the material has no
            // presets, the preset setting is left as it was.
            if (mMaterialMetadata.Presets.Any())
            {
                // The material's presets follow the default preset
                mModelRenderingSettings.PresetsSetting = PresetsSetting.WithPresets(new[] { ModelRenderingPreset.Default }.Union(mMaterialMetadata.Presets.Select(p => new ModelRenderingPreset(p.Label))).ToArray());

                mModelRenderingSettings.Preset = ModelRenderingPreset.Default;
            }
        }

        protected override void DisposeResources()
        {
            base.DisposeResources();
            if (mPresetsCancellationToken != null)
            {
                // Cancelling makes an in-flight preset load discard its result instead of
                // installing a material after disposal.
                mPresetsCancellationToken.Cancel();
                mPresetsCancellationToken = null;
            }
            mMaterialMetadata = null;
        }

        protected override void OnRenderingSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnRenderingSettingsChanged(sender, e);

            if (e.PropertyName == nameof(ModelRenderingSettings.Preset))
            {
                // Runs without being awaited; LoadPresetAsync catches and logs its own errors.
                LoadPresetAsync(mModelRenderingSettings.Preset);
            }
        }
        #endregion


        #region Private Methods
        /// <summary>
        /// Any type other than MetalRoughness maps to SpecularGlossiness, so a preset reload keeps
        /// the current material's workflow.
        /// </summary>
        private SBSWorkflowType GetWorkflowTypeFromMaterial(IGLPbrMaterial pbrMaterial)
        {
            if (pbrMaterial.Type == GLPbrMaterialType.MetalRoughness)
            {
                return SBSWorkflowType.MetalRoughness;
            }
            return SBSWorkflowType.SpecularGlossiness;
        }

        private string GetLoadingPresetNotificationText(ModelRenderingPreset modelRenderingPreset)
        {
            if (modelRenderingPreset == ModelRenderingPreset.Default)
            {
                return "Loading default preset";
            }

            return $"Loading preset '{modelRenderingPreset.Name}'";
        }

        private async Task LoadPresetAsync(ModelRenderingPreset modelRenderingPreset)
        {
            // Preset changes that arrive before the scene is loaded are ignored, since the
            // metadata and current material may not exist yet.
            if (!mIsSceneLoaded)
            {
                return;
            }

            try
            {
                // An earlier load still running sees its token cancelled and discards its result
                // at the check below.
                if (mPresetsCancellationToken != null)
                {
                    mPresetsCancellationToken.Cancel();
                }

                RaiseShowNotification(GetLoadingPresetNotificationText(modelRenderingPreset));

                mPresetsCancellationToken = new CancellationTokenSource();
                var cancellation = mPresetsCancellationToken.Token;
                // When no label matches, as with Default, selectedPreset is null and is passed on
                // as null.
                var selectedPreset = mMaterialMetadata.Presets.FirstOrDefault(p => p.Label == modelRenderingPreset.Name);
                var loader = new SBSARPbrMaterialLoader();
                var result = await loader.LoadWithPresetAsync(mMaterialMetadata, selectedPreset, mSceneSettings.SBSOutputSize,
                    GetWorkflowTypeFromMaterial(mRenderingHelper.Material), SBSImageGenerationOptions.GenerateThumbnails,
                    cancellation);
                // A load cancelled while running can still return a result, which is disposed
                // rather than shown; the notification stays up unless a load succeeds.
                if (result.IsSuccessful && !cancellation.IsCancellationRequested)
                {
                    mRenderingHelper.Material = result.Material;
                    RaiseHideNotification();
                    RaiseRequiresRefresh();
                }
                else
                {
                    // Material may be null when the load did not succeed.
                    result.Material?.Dispose();
                }
            }
            catch (OperationCanceledException)
            {
                // NO OP
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while loading preset");
            }
        }
        #endregion
    }
}
