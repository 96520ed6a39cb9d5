/*
 * Creates material visualizers for MEF importers. MEF passes the file system, preview generator,
 * popup queue and settings provider once, through the importing constructor. Each Create call
 * hands those same four services, plus the requested PBR workflow, to a new visualizer.
 */
using System.ComponentModel.Composition;
using sybelio;
using sybelio.IO;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.Components.ModelsVisualizer.MaterialVisualizer
{
    /// <summary>
    /// Shared MEF part, so one factory serves every importer. Each Create call still builds a
    /// separate visualizer over the same injected services.
    /// </summary>
    [Export(typeof(IMaterialVisualizerFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MaterialVisualizerFactory : IMaterialVisualizerFactory
    {
        private readonly IFileSystem mFileSystem;
        private readonly IPreviewsGenerator mPreviewsGenerator;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IModelVisualizerSettingsProvider mSettingsProvider;

        [ImportingConstructor]
        public MaterialVisualizerFactory(IFileSystem fileSystem, IPreviewsGenerator previewsGenerator, IPopupNotificationsQueue popupNotificationsQueue,
            IModelVisualizerSettingsProvider settingsProvider)
        {
            mFileSystem = fileSystem;
            mSettingsProvider = settingsProvider;
            mPreviewsGenerator = previewsGenerator;
            mPopupNotificationsQueue = popupNotificationsQueue;
        }

        /// <summary>
        /// The workflow is passed straight through and not kept, so callers can ask the same shared
        /// factory for visualizers with different workflows.
        /// </summary>
        public IMaterialVisualizer Create(PbrWorkflowType workflowType)
        {
            return new MaterialVisualizer(mFileSystem, mPreviewsGenerator, mPopupNotificationsQueue, mSettingsProvider, workflowType);
        }
    }
}
