/*
 * Shared MEF factory for model visualizers. It reports which viewing modes a file supports, based
 * on its extension. It also creates new ModelVisualizer instances with the injected file system
 * and settings provider.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Connecter.IO;
using sybelio.IO;

namespace Connecter.Components.ModelsVisualizer
{
    [Export(typeof(IModelVisualizerFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ModelVisualizerFactory : IModelVisualizerFactory
    {
        private readonly IFileSystem mFileSystem;
        private readonly IModelVisualizerSettingsProvider mSettingsProvider;

        [ImportingConstructor]
        public ModelVisualizerFactory(IFileSystem fileSystem, IModelVisualizerSettingsProvider settingsProvider)
        {
            mFileSystem = fileSystem;
            mSettingsProvider = settingsProvider;
        }

        public IEnumerable<ModelVisualizerMode> GetSupportedModes(FilePath filePath)
        {
            List<ModelVisualizerMode> supportedModes = new List<ModelVisualizerMode>();

            // The two checks are independent. An extension found in both sets yields Model
            // followed by Animation, and an extension found in neither yields an empty list.
            if (ModelVisualizerSupportedExtensions.Contains(filePath.FileExtension))
            {
                supportedModes.Add(ModelVisualizerMode.Model);
            }

            if (ModelVisualizerAnimationSupportedExtensions.Contains(filePath.FileExtension))
            {
                supportedModes.Add(ModelVisualizerMode.Animation);
            }

            return supportedModes;
        }

        public IModelVisualizer Create()
        {
            return new ModelVisualizer(mFileSystem, mSettingsProvider);
        }
    }
}
