using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Extensibility;
using Connecter.Teamwork;
using Connecter.Teamwork.Components.WebCatalogsEventDispatcher;
using Moq;
using Xunit;

namespace Connecter.Tests.Teamwork
{
    /// <summary>
    /// The web-catalog dispatcher's event step: tag events of a workspace are mapped, sent to the
    /// web catalog and the sync progress is kept in the workspace's shared settings, from which
    /// the background process shows it.
    /// </summary>
    public class WebCatalogsDispatcherTests
    {
        private readonly Dictionary<ushort, string> mStoredSettings = new Dictionary<ushort, string>();
        private readonly Mock<IHostedTeamworkSharedSettingsProviderFactory> mSettingsFactory = new Mock<IHostedTeamworkSharedSettingsProviderFactory>();

        public WebCatalogsDispatcherTests()
        {
            // The workspace's shared settings, kept in memory.
            var settings = new Mock<ISettingsProvider>();
            settings.Setup(s => s.SetStringValue(It.IsAny<ushort>(), It.IsAny<string>())).Callback<ushort, string>((k, v) => mStoredSettings[k] = v);
            settings.Setup(s => s.TryGetStringValue(It.IsAny<ushort>())).Returns<ushort>(k => mStoredSettings.TryGetValue(k, out var v) ? v : null);
            settings.Setup(s => s.DeleteSetting(It.IsAny<ushort>())).Callback<ushort>(k => mStoredSettings.Remove(k));
            mSettingsFactory.Setup(f => f.CreateSettingsProvider(It.IsAny<IHostedTeamworkWorkspace>(), It.IsAny<string>())).Returns(settings.Object);
        }

        [Fact]
        public void TagEventsAreSentToTheWebCatalogAndTheProgressIsKeptInTheWorkspaceSettings()
        {
            var webCatalogGuid = Guid.NewGuid();
            var sent = new List<IIntegrationEvent>();
            var api = new Mock<IWebCatalogsApi>();
            api.Setup(a => a.SendEventAsync(webCatalogGuid, It.IsAny<IIntegrationEvent>()))
               .Callback<Guid, IIntegrationEvent>((g, e) => sent.Add(e))
               .Returns(System.Threading.Tasks.Task.FromResult(0));
            IProgressStorage progressStorage = new ToDBProgressStorage(null, mSettingsFactory.Object);
            var progress = WebCatalogSyncProgress.Create(webCatalogGuid, StepType.SyncFromEvents, null, 41, false);
            progress.OperationInfo = new OperationInfo("All synced for now");
            var mapper = new TagEventsMapper(api.Object, progressStorage, webCatalogGuid);

            // The mapper handles the workspace event types the entities and the 018 data providers write.
            var furniture = Guid.NewGuid().ToString();
            var events = new IWorkspaceEvent[]
            {
                new CategoryAddedWorkspaceEvent(furniture, string.Empty, "Furniture"),
                new CategoryChangedWorkspaceEvent(furniture, "Color", "#ff0000"),
                new CategoryChangedWorkspaceEvent(furniture, "Name", "Chairs"),
            };
            foreach (var evnt in events.Where(mapper.CanHandle))
            {
                mapper.SendAsync(evnt, progress).Wait();
            }

            // Only the name change of the two changes is sent.
            Assert.Equal(new[] { "TagAdded", "TagNameChanged" }, sent.Select(e => e.Type));
            var added = ((TagAddedIntegrationEvent)sent[0]).Payload;
            Assert.Equal(new[] { webCatalogGuid.ToString(), furniture, "Furniture" }, new[] { added.WebCatalogGuid, added.Guid, added.Name });
            Assert.Equal("Chairs", ((TagNameChangedIntegrationEvent)sent[1]).Payload.NewName);

            // Another dispatcher instance reads the progress back from the workspace's settings.
            var stored = ((IProgressStorage)new ToDBProgressStorage(null, mSettingsFactory.Object)).GetSyncProgressAsync().Result;
            Assert.Equal(webCatalogGuid, stored.WebCatalogGuid);
            Assert.Same(StepType.SyncFromEvents, stored.CurrentStepType);
            Assert.Equal(41, stored.LastWorkspaceEventID);
            Assert.True(stored.IsSyncingChanges);
            Assert.Equal("Now syncing updated metadata", stored.OperationInfo.StatusMessage);

            progressStorage.ClearProgressAsync().Wait();
            Assert.Null(progressStorage.GetSyncProgressAsync().Result);
        }

        /// <summary>
        /// A sync running without errors, with its progress kept in the workspace's settings, is
        /// shown as running.
        /// </summary>
        [Fact]
        public void ASyncRunningWithoutErrorsIsShownAsRunning()
        {
            IProgressStorage progressStorage = new ToDBProgressStorage(null, mSettingsFactory.Object);
            progressStorage.SaveSyncProgressAsync(WebCatalogSyncProgress.Create(Guid.NewGuid(), StepType.SyncFromEvents, null, 41, false)).Wait();
            var reporter = new WebCatalogsBackgroundProgress(null) { Status = BackgroundProcessStatus.Running };
            reporter.AutoreportFromStorage(progressStorage);

            Assert.Equal(BackgroundProcessStatus.Running, reporter.GetProgressAsync().Result.Status);
        }
    }
}
