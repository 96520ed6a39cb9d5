namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    using Connecter.Components.WebCatalogsEventsDispatcher;
    using Connecter.Teamwork;
    using Newtonsoft.Json;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;

    /// <summary>
    /// Keeps sync progress, previews progress, the last fix version and the dedicated syncer as
    /// separate entries in one shared-settings section of the workspace.
    /// </summary>
    internal class ToDBProgressStorage : IProgressStorage, IDedicatedSyncerStorage
    {
        /// <summary>
        /// All entries live under this fixed section; changing it leaves earlier stored progress
        /// unreachable.
        /// </summary>
        private const string SectionID = "4be9022e-e4c5-43b6-a8d5-4a0c805b0857";
        private readonly ISettingsProvider mSettingsProvider;

        public ToDBProgressStorage(IHostedTeamworkWorkspace workspace, IHostedTeamworkSharedSettingsProviderFactory settingsProviderFactory)
        {
            mSettingsProvider = settingsProviderFactory.CreateSettingsProvider(workspace, SectionID);
        }

        #region IProgressStorage

        /// <summary>
        /// Yields null when nothing is stored or the stored JSON does not deserialize; the error is
        /// only logged, so a corrupt entry reads as no progress.
        /// </summary>
        Task<WebCatalogSyncProgress> IProgressStorage.GetSyncProgressAsync()
        {
            return Task.Run(() =>
            {
                WebCatalogSyncProgressDTO syncProgressDTO = null;
                try
                {
                    syncProgressDTO = mSettingsProvider.TryGetSettingValueJSON<WebCatalogSyncProgressDTO>((IntegrationSettingID)ESettingsID.Sync_Progress);
                }
                catch (JsonSerializationException ex)
                {
                    Log.Error(ex, "Error while deserializing step");
                }
                return syncProgressDTO?.ToSyncProgress();
            });
        }

        /// <summary>
        /// Stored through the DTO because StepType and DataSet are kept as a code and an entry
        /// array rather than serialized directly.
        /// </summary>
        Task IProgressStorage.SaveSyncProgressAsync(WebCatalogSyncProgress progress)
        {
            return Task.Run(() =>
            {
                mSettingsProvider.SetSettingValueJSON((IntegrationSettingID)ESettingsID.Sync_Progress, WebCatalogSyncProgressDTO.FromSyncProgress(progress));
            });
        }

        /// <summary>
        /// Same rule as sync progress: a deserialization failure is logged and returns null.
        /// </summary>
        Task<PreviewsSyncProgress> IProgressStorage.GetPreviewsSyncProgressAsync()
        {
            return Task.Run(() =>
            {
                PreviewsSyncProgress syncProgress = null;
                try
                {
                    syncProgress = mSettingsProvider.TryGetSettingValueJSON<PreviewsSyncProgress>((IntegrationSettingID)ESettingsID.Previews_Progress);
                }
                catch (JsonSerializationException ex)
                {
                    Log.Error(ex, "Error while deserializing PreviewsSyncProgress");
                }
                return syncProgress;
            });
        }

        /// <summary>
        /// Settings calls are synchronous, so each one runs on a pool thread to keep callers
        /// asynchronous.
        /// </summary>
        Task<int> IProgressStorage.GetLastFixVersionAsync()
        {
            return Task.Run(() =>
            {
                return mSettingsProvider.TryGetIntValue((IntegrationSettingID)ESettingsID.Sync_FixVersion);
            });
        }

        Task IProgressStorage.SetLastFixVersionAsync(int version)
        {
            return Task.Run(() =>
            {
                mSettingsProvider.SetIntValue((IntegrationSettingID)ESettingsID.Sync_FixVersion, version);
            });
        }

        Task IProgressStorage.SavePreviewsSyncProgressAsync(PreviewsSyncProgress progress)
        {
            return Task.Run(() =>
            {
                mSettingsProvider.SetSettingValueJSON((IntegrationSettingID)ESettingsID.Previews_Progress, progress);
            });
        }

        /// <summary>
        /// Removes both sync and previews progress but keeps the last fix version and the dedicated
        /// syncer.
        /// </summary>
        Task IProgressStorage.ClearProgressAsync()
        {
            return Task.Run(() =>
            {
                mSettingsProvider.DeleteSetting((IntegrationSettingID)ESettingsID.Sync_Progress);
                mSettingsProvider.DeleteSetting((IntegrationSettingID)ESettingsID.Previews_Progress);
            });
        }

        #endregion

        #region IDedicatedSyncerStorage

        /// <summary>
        /// The token only stops the work if it is cancelled before the read starts; a failed
        /// deserialization is logged and read as no syncer.
        /// </summary>
        Task<DedicatedSyncerInfo> IDedicatedSyncerStorage.GetDedicatedSyncerAsync(System.Threading.CancellationToken cancellation)
        {
            return Task.Run(() =>
            {
                DedicatedSyncerInfo exportStatus = null;
                try
                {
                    exportStatus = mSettingsProvider.TryGetSettingValueJSON<DedicatedSyncerInfo>((IntegrationSettingID)ESettingsID.Sync_Syncer);
                }
                catch (JsonSerializationException ex)
                {
                    Log.Error(ex, "Error while deserializing step");
                }
                return exportStatus;
            }, cancellation);
        }

        Task IDedicatedSyncerStorage.SetDedicatedSyncerAsync(DedicatedSyncerInfo dedicatedSyncer)
        {
            return Task.Run(() =>
            {
                mSettingsProvider.SetSettingValueJSON((IntegrationSettingID)ESettingsID.Sync_Syncer, dedicatedSyncer);
            });
        }

        Task IDedicatedSyncerStorage.ClearSyncerAsync()
        {
            return Task.Run(() =>
            {
                mSettingsProvider.DeleteSetting((IntegrationSettingID)ESettingsID.Sync_Syncer);
            });
        }

        #endregion
    }
}
