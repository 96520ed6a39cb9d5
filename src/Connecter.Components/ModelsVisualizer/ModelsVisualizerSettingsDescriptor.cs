using System.ComponentModel.Composition;
using Connecter.Components.ModelsVisualizer.PBR;
using Connecter.Extensibility;

namespace Connecter.Components.ModelsVisualizer
{
   
    /// <summary>
    /// Exposes the models visualizer settings.
    /// </summary>
    [Export(typeof (IObjectWithSettings))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ModelsVisualizerSettingsDescriptor : IObjectWithSettings
    {
        /// <summary>
        /// Supplied by MEF through the importing constructor. This descriptor is a shared export,
        /// so one instance serves every importer.
        /// </summary>
        private readonly IModelVisualizerSettingsProvider mModelVisualizerSettingsProvider;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModelsVisualizerSettingsDescriptor" /> class.
        /// </summary>
        /// <param name="modelVisualizerSettingsProvider">The model visualizer settings provider.</param>
        [ImportingConstructor]
        public ModelsVisualizerSettingsDescriptor(IModelVisualizerSettingsProvider modelVisualizerSettingsProvider)
        {
            mModelVisualizerSettingsProvider = modelVisualizerSettingsProvider;
        }

        /// <summary>
        /// Gets or sets the HDR load mode.
        /// </summary>
        /// <value>The load mode.</value>
        public HdrLoadMode HdrLoadMode
        {
            // The getter reads the static PBR default, not the provider. The setter writes both,
            // so they stay in step.
            get { return PBR.PBRDefaultRenderingSettings.HdrLoadMode; }
            set
            {
                PBR.PBRDefaultRenderingSettings.HdrLoadMode = value;
                mModelVisualizerSettingsProvider.HdrLoadMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the environment lighting mode.
        /// </summary>
        /// <value>The environment lighting mode.</value>
        public EnvironmentLightingMode EnvironmentLightingMode
        {
            // Unlike HdrLoadMode, this getter reads the provider. The setter still updates both
            // the provider and the static PBR default.
            get { return mModelVisualizerSettingsProvider.EnvironmentLightingMode; }
            set
            {
                mModelVisualizerSettingsProvider.EnvironmentLightingMode = value;
                PBR.PBRDefaultRenderingSettings.EnvironmentLightingMode = value;
            }
        }
    }
}
