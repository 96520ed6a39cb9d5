using System.ComponentModel.Composition;
using Connecter.Extensibility;

namespace Connecter.ViewModels.PreviewsPanel
{
    /// <summary>
    /// Keeps the previews panel's layout (its row height and the split of its two panes) across
    /// runs: on start the stored settings go to the main area, which the main window already
    /// holds; before shutdown the main area writes its current layout into them and they are
    /// stored.
    /// </summary>
    [Export(typeof(IApplicationComponent))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class PreviewsPanelSettingsComponent : ApplicationComponentBase
    {
        private readonly ISettingsManager mSettingsManager;

        [ImportingConstructor]
        public PreviewsPanelSettingsComponent(ISettingsManager settingsManager)
        {
            mSettingsManager = settingsManager;
        }

        public override void Start()
        {
            // Published as a last event too, so a main area made later still restores it.
            MessageBus.PublishEvent(new PreviewsPanelSettingsLoaded(mSettingsManager.PreviewsPanelSettings));
        }

        public override void BeforeShutDown()
        {
            // The main window is still open here; its main area fills the settings in place.
            var settings = mSettingsManager.PreviewsPanelSettings;
            MessageBus.SendMessage(new UpdatePreviewsPanelSettingsMessage(settings));
            mSettingsManager.PreviewsPanelSettings = settings;
        }
    }
}
