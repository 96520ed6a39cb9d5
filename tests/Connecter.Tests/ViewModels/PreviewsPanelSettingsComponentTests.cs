using System;
using System.IO;
using Connecter.Model;
using Connecter.ViewModels.PreviewsPanel;
using sybelio.IO;
using Xunit;

namespace Connecter.Tests.ViewModels
{
    /// <summary>
    /// The previews panel layout goes from the application settings to the main area on start and
    /// back, as the main area wrote it, before shutdown (the main area's handlers stand in here).
    /// </summary>
    public class PreviewsPanelSettingsComponentTests : IDisposable
    {
        private readonly string mDirectory = Path.Combine(Path.GetTempPath(), "PreviewsPanelSettings_" + Guid.NewGuid().ToString("N"));
        private PreviewsPanelSettingsLoaded mLoaded;

        public void Dispose()
        {
            if (Directory.Exists(mDirectory))
                Directory.Delete(mDirectory, true);
        }

        private SettingsManager Open()
        {
            var manager = new SettingsManager(null, new ApplicationSettingsProvider(new FileSystem()));
            manager.Initialize(mDirectory, Path.Combine(mDirectory, "user"), Path.Combine(mDirectory, "plugins"), Path.Combine(mDirectory, "logs"), Path.Combine(mDirectory, "lib"));
            return manager;
        }

        private void OnLoaded(PreviewsPanelSettingsLoaded evnt)
        {
            mLoaded = evnt;
        }

        private static void OnUpdate(UpdatePreviewsPanelSettingsMessage message)
        {
            message.Settings.HorizontalPanelHeight = 180;
            message.Settings.HorizontalPanelLayoutData = new PreviewsPanelLayoutData { SinglePreviewsPanelSize = 300, MultiPreviewsPanelSize = 500 };
        }

        [Fact]
        public void The_stored_layout_reaches_the_main_area_and_its_update_is_stored_at_shutdown()
        {
            var component = new PreviewsPanelSettingsComponent(Open());
            MessageBus.RegisterEventHandler<PreviewsPanelSettingsLoaded>(OnLoaded);
            MessageBus.RegistedMessageHandler<UpdatePreviewsPanelSettingsMessage>(OnUpdate);
            try
            {
                component.Start();
                Assert.Equal(PreviewsPanelSettings.DefaultVerticalPreviewsPanelHeight, mLoaded.Settings.HorizontalPanelHeight);

                component.BeforeShutDown();
            }
            finally
            {
                MessageBus.UnregisterEventHandler<PreviewsPanelSettingsLoaded>(OnLoaded);
                MessageBus.UnregistedMessageHandler<UpdatePreviewsPanelSettingsMessage>(OnUpdate);
            }

            var stored = Open().PreviewsPanelSettings;
            Assert.Equal(180, stored.HorizontalPanelHeight);
            Assert.Equal(300, stored.HorizontalPanelLayoutData.SinglePreviewsPanelSize);
            Assert.Equal(500, stored.HorizontalPanelLayoutData.MultiPreviewsPanelSize);
        }
    }
}
