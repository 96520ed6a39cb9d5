/*
 * Prepares the model visualizer during application startup. It first initializes OpenTK with the
 * native backend preferred, and points the Assimp native-library resolver at the settings
 * manager's library directory. It then compares the stored Assimp and Substance visualizer
 * versions with the current constants, and writes the current value back for each one that
 * differs. Next it copies the HDR load mode and the environment lighting mode from the settings
 * into the PBR defaults. Finally it publishes a ModelVisualizerInitialized event, which holds a
 * version change for each visualizer whose stored version differed and null for the other.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Assimp.Unmanaged;
using Connecter.Extensibility;
using OpenTK;

namespace Connecter.Components.ModelsVisualizer
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof(IStartupAction))]
    internal class ConfigureModelVisualizerStartupAction : IStartupAction
    {
        /// <summary>
        /// A stored value that differs from these constants counts as a mismatch. For example, a
        /// stored Assimp version of 7 is rewritten to 8, and the event then carries a change from 7
        /// to 8.
        /// </summary>
        private const int CurrentAssimpVisualizerVersion = 8;
        private const int CurrentSubstanceVisualizerVersion = 10;

        private readonly ISettingsManager mSettingsManager;
        private readonly IModelVisualizerSettingsProvider mSettingsProvider;

        /// <summary>
        /// This is the smallest value a double can hold, so this action sits at one end of any
        /// ordering by this property.
        /// </summary>
        public double OrderingPriority => double.MinValue;

        [ImportingConstructor]
        public ConfigureModelVisualizerStartupAction(ISettingsManager settingsManager,
            IModelVisualizerSettingsProvider modelVisualizerSettingsProvider)
        {
            mSettingsManager = settingsManager;
            mSettingsProvider = modelVisualizerSettingsProvider;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                // A failure here is swallowed, so the library probing, the version check and the
                // event still run.
                Toolkit.Init(new ToolkitOptions
                {
                    Backend = PlatformBackend.PreferNative,
                });
            }
            catch (Exception)
            {
            }

            AssimpLibrary.Instance.Resolver.SetProbingPaths(mSettingsManager.LibDirectory.FullPath);

            // The previous values are read before the provider is overwritten, because the event
            // has to report them.
            int assimpVisualizerPreviousVersion = mSettingsProvider.AssimpVisualizerVersion;
            int substanceVisualizerPreviousVersion = mSettingsProvider.SubstanceVisualizerVersion;

            bool assimpVisualizerVersionMismatch = assimpVisualizerPreviousVersion != CurrentAssimpVisualizerVersion;
            bool substanceVisualizerVersionMismatch = substanceVisualizerPreviousVersion != CurrentSubstanceVisualizerVersion;

            if (assimpVisualizerVersionMismatch)
            {
                mSettingsProvider.AssimpVisualizerVersion = CurrentAssimpVisualizerVersion;
            }

            if (substanceVisualizerVersionMismatch)
            {
                mSettingsProvider.SubstanceVisualizerVersion = CurrentSubstanceVisualizerVersion;
            }

            // Any exception from reading the provider or assigning the PBR defaults is swallowed,
            // so the event below is still published.
            try
            {
                PBR.PBRDefaultRenderingSettings.HdrLoadMode = mSettingsProvider.HdrLoadMode;
                PBR.PBRDefaultRenderingSettings.EnvironmentLightingMode = mSettingsProvider.EnvironmentLightingMode;
            }
            catch (Exception)
            {
            }

            // The event is published only after the provider holds the current versions.
            await MessageBus.PublishEventAsync(new ModelVisualizerInitialized(
                 assimpVisualizerVersionMismatch ?
                    new VisualizerVersionChange(assimpVisualizerPreviousVersion, CurrentAssimpVisualizerVersion) : null,
                substanceVisualizerVersionMismatch ?
                    new VisualizerVersionChange(substanceVisualizerPreviousVersion, CurrentSubstanceVisualizerVersion) : null
            ));
        }
    }
}
