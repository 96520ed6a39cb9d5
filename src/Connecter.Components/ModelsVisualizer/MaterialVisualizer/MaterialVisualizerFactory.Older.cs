/*
 * Registers one shared factory with MEF. Each Create call returns a new MaterialVisualizer built
 * with the settings provider that the container injected into the factory.
 */
using System.ComponentModel.Composition;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    [Export(typeof(IMaterialVisualizerFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MaterialVisualizerFactory : IMaterialVisualizerFactory
    {
        private readonly IModelVisualizerSettingsProvider mSettingsProvider;

        [ImportingConstructor]
        public MaterialVisualizerFactory(IModelVisualizerSettingsProvider settingsProvider)
        {
            mSettingsProvider = settingsProvider;
        }

        public IMaterialVisualizer Create()
        {
            return new MaterialVisualizer(mSettingsProvider);
        }
    }
}
