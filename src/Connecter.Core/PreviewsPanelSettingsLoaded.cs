/*
 * Domain event that carries the previews panel settings once they are loaded; the settings are set
 * only through the constructor.
 */
namespace Connecter
{
    public class PreviewsPanelSettingsLoaded : IDomainEvent
    {
        public PreviewsPanelSettings Settings
        {
            get;
            private set;
        }

        public PreviewsPanelSettingsLoaded(PreviewsPanelSettings settings)
        {
            Settings = settings;
        }
    }
}
