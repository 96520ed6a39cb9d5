/*
 * Message carrying previews panel settings for an update; the settings are fixed when the message
 * is constructed.
 */
namespace Connecter
{
    public class UpdatePreviewsPanelSettingsMessage : IMessage
    {
        public PreviewsPanelSettings Settings
        {
            get;
            private set;
        }

        public UpdatePreviewsPanelSettingsMessage(PreviewsPanelSettings settings)
        {
            Settings = settings;
        }
    }
}
