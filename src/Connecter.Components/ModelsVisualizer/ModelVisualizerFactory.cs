/*
 * MEF exports a single shared IModelVisualizerFactory that holds the imported file, content,
 * preview, notification and settings services. Create passes those same services to a new
 * ModelVisualizer on every call. CanVisualize and GetSupportedModes answer format queries from
 * static extension lists.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using sybelio.IO;
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.Components.ModelsVisualizer
{
    /// <summary>
    /// With the Shared creation policy the container hands out one factory, so every visualizer it
    /// creates receives the same service instances.
    /// </summary>
    [Export(typeof(IModelVisualizerFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ModelVisualizerFactory : IModelVisualizerFactory
    {
        readonly IFileSystem mFileSystem;
        readonly IFileContentService mFileContentService;
        readonly IImagePreviewsGenerator mImagePreviesGenerator;
        readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        readonly IModelVisualizerSettingsProvider mSettingsProvider;

        [ImportingConstructor]
        public ModelVisualizerFactory(IFileSystem fileSystem, IFileContentService fileContentService, IImagePreviewsGenerator imagePreviesGenerator, 
            IPopupNotificationsQueue popupNotificationsQueue, IModelVisualizerSettingsProvider settingsProvider)
        {
            mFileSystem = fileSystem;
            mImagePreviesGenerator = imagePreviesGenerator;
            mSettingsProvider = settingsProvider;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mFileContentService = fileContentService;
        }

        public bool CanVisualize(FileExtension format)
        {
            return ModelVisualizerSupportedExtensions.Contains(format);
        }

        public IEnumerable<ModelVisualizerMode> GetSupportedModes(FileExtension format)
        {
            var modes = new List<ModelVisualizerMode>();
            // ShowGeometry is always listed before PlayAnimation. A format that appears only in
            // the animation list gets just PlayAnimation, and a format in neither list gets an
            // empty list.
            if (ModelVisualizerSupportedExtensions.Contains(format))
                modes.Add(ModelVisualizerMode.ShowGeometry);

            if (ModelVisualizerAnimationSupportedExtensions.Contains(format))
                modes.Add(ModelVisualizerMode.PlayAnimation);

            return modes;
        }

        public IModelVisualizer Create()
        {
            // Returns a new instance on each call, which the caller then holds.
            return new ModelVisualizer(mFileSystem, mFileContentService, mImagePreviesGenerator, mPopupNotificationsQueue, mSettingsProvider);
        }
    }
}
