/*
 * Shows a Substance archive material in a PBR scene and lets the user switch among the material's
 * presets. LoadMaterialAsync loads the file with reflections and keeps its metadata. OnSceneLoaded
 * then offers Default plus the material's preset labels. A change of the Preset setting starts
 * LoadPresetAsync, which cancels any earlier preset load and swaps in the new material only if the
 * load succeeded and was not cancelled. DisposeResources cancels a pending preset load and drops
 * the metadata.
 */
namespace Connecter.Model.ModelsVisualizer
{
    using Connecter.IO;
    using Sybelio.FileFormats.Substance;
    using Sybelio.OpenGL.PBR;
    using sybelio.Diagnostics;
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class SBSARSceneRenderer : PBRSceneRendererBase
    {
        private readonly FilePath mFilePath;
        /// <summary>
        /// Set by LoadMaterialAsync, read by OnSceneLoaded and LoadPresetAsync, cleared by
        /// DisposeResources.
        /// </summary>
        private SBSMaterialMetadata mMaterialMetadata;
        /// <summary>
        /// Source for the latest preset load; each new load cancels the previous one, so only the
        /// newest result is applied.
        /// </summary>
        private CancellationTokenSource mPresetsCancellationToken;

        public SBSARSceneRenderer(FilePath filePath, PbrRenderingQuality renderingQuality = (PbrRenderingQuality.High)) : base(renderingQuality)
        {
            mFilePath = filePath;
        }

        protected override async Task<PbrMaterialLoadResult> LoadMaterialAsync(CancellationToken cancellation)
        {
            SBSARPbrMaterialLoadResult pbrMaterialLoadResult = await new SBSARPbrMaterialLoader()
                .LoadAsync(mFilePath, mSceneSettings.SBSOutputSize, SBSImageGenerationOptions.RenderReflections, cancellation);

            // Kept so preset loads can regenerate from the metadata instead of reading the file
            // again.
            mMaterialMetadata = pbrMaterialLoadResult.SBSMaterialMetadata;

            return pbrMaterialLoadResult;
        }

        protected override void OnSceneLoaded()
        {
            base.OnSceneLoaded();

            // The preset choices are only replaced when the material declares at least one preset.
            if (mMaterialMetadata.Presets.Any())
            {
                // Default comes first and Union drops duplicates, so labels "Rust" and "Clean"
                // give the choices Default, Rust, Clean.
                mModelRenderingSettings.PresetsSetting = 
                    PresetsSetting.WithPresets(new[] { ModelRenderingPreset.Default }
                        .Union(mMaterialMetadata.Presets.Select(p => new ModelRenderingPreset(p.Label)))
                        .ToArray());
                mModelRenderingSettings.Preset = ModelRenderingPreset.Default;
            }
        }

        private SBSWorkflowType GetWorkflowTypeFromMaterial(IGLPbrMaterial pbrMaterial)
        {
            // Any type other than Metallic maps to SpecularGlossiness.
            return pbrMaterial.Type == GLPbrMaterialType.Metallic ? SBSWorkflowType.MetallicRoughness : SBSWorkflowType.SpecularGlossiness;
        }

        private string GetLoadingPresetNotificationText(ModelRenderingPreset modelRenderingPreset)
        {
            return modelRenderingPreset == ModelRenderingPreset.Default ? "Loading default preset" : $"Loading preset '{modelRenderingPreset.Name}'";
        }

        private async Task LoadPresetAsync(ModelRenderingPreset modelRenderingPreset)
        {
            // Preset changes before the scene has loaded are ignored.
            if (mIsSceneLoaded)
            {
                try
                {
                    if (mPresetsCancellationToken != null)
                    {
                        // The earlier load's token now reports cancellation, so its result is
                        // discarded when it finishes.
                        mPresetsCancellationToken.Cancel();
                    }

                    RaiseShowNotification(GetLoadingPresetNotificationText(modelRenderingPreset));

                    mPresetsCancellationToken = new CancellationTokenSource();
                    var cancellation = mPresetsCancellationToken.Token;
                    // When no preset label equals the name, null is passed to the loader.
                    var sbsMaterialPreset = mMaterialMetadata.Presets.FirstOrDefault(p => p.Label == modelRenderingPreset.Name);

                    var loader = new SBSARPbrMaterialLoader();
                    // The workflow comes from the current material, so the regenerated material
                    // keeps the same type.
                    var pbrMaterialLoadResult = await loader.LoadWithPresetAsync(mMaterialMetadata, sbsMaterialPreset, mSceneSettings.SBSOutputSize, GetWorkflowTypeFromMaterial(mRenderingHelper.Material), SBSImageGenerationOptions.RenderReflections, cancellation);

                    if (pbrMaterialLoadResult.IsSuccessful && !cancellation.IsCancellationRequested)
                    {
                        mRenderingHelper.Material = pbrMaterialLoadResult.Material;

                        RaiseHideNotification();
                        RaiseRequiresRefresh();
                    }
                    else
                    {
                        // A discarded result never reaches the rendering helper, so its material
                        // is disposed here.
                        pbrMaterialLoadResult.Material?.Dispose();

                        // After cancellation the notification is left alone because the newer load
                        // owns it.
                        if (!cancellation.IsCancellationRequested)
                        {
                            RaiseHideNotification();
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception exc)
                {
                    Log.Error(exc, "Error while loading preset");
                }
            }
        }

        protected override void DisposeResources()
        {
            base.DisposeResources();

            // Cancelling here makes a still running preset load discard its result instead of
            // applying it.
            if (mPresetsCancellationToken != null)
            {
                mPresetsCancellationToken.Cancel();
                mPresetsCancellationToken = null;
            }

            mMaterialMetadata = null;
        }

        protected override void OnRenderingSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnRenderingSettingsChanged(sender, e);

            if (e.PropertyName == nameof(mModelRenderingSettings.Preset))
            {
                // Not awaited; LoadPresetAsync catches and logs its own exceptions.
                LoadPresetAsync(mModelRenderingSettings.Preset);
            }
        }
    }
}
