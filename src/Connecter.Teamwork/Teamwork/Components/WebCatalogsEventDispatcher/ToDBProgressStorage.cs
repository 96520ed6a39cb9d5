/*
 * Persists web catalog sync progress, previews sync progress, a fix version number and dedicated
 * syncer info as keys in one shared settings section for a workspace. Every operation wraps a
 * synchronous settings provider call in Task.Run, so callers await it without blocking on the
 * provider. Sync progress goes through a DTO conversion, while previews progress and syncer info
 * are written as JSON directly. The JSON read methods log a JsonSerializationException and return
 * null, so a corrupt entry looks the same to callers as a missing one.
 */
namespace Connecter.Teamwork.Components.WebCatalogsEventDispatcher
{
    using Connecter.Components.WebCatalogsEventsDispatcher;
    using Connecter.Teamwork;
    using Newtonsoft.Json;
    using System.Threading.Tasks;
    using sybelio.Diagnostics;

    internal class ToDBProgressStorage : IProgressStorage, IDedicatedSyncerStorage
    {
        /// <summary>
        /// Fixed section identifier passed to the factory, so every key used below lives in this
        /// one section of the workspace's shared settings.
        /// </summary>
        private const string SectionID = "4be9022e-e4c5-43b6-a8d5-4a0c805b0857";
        private readonly ISettingsProvider mSettingsProvider;

        public ToDBProgressStorage(IHostedTeamworkWorkspace workspace, IHostedTeamworkSharedSettingsProviderFactory settingsProviderFactory)
        {
            mSettingsProvider = settingsProviderFactory.CreateSettingsProvider(workspace, SectionID);
        }

        #region IProgressStorage

        Task<WebCatalogSyncProgress> IProgressStorage.GetSyncProgressAsync()
        {
            return Task.Run(() =>
            {
                WebCatalogSyncProgressDTO syncProgressDTO = null;
                try
                {
                    syncProgressDTO = mSettingsProvider.TryGetSettingValueJSON<WebCatalogSyncProgressDTO>(StorageSettingKeys.Progress);
                }
                catch (JsonSerializationException ex)
                {
                    Log.Error(ex, "Error while deserializing step");
                }
                // Null when the key is absent or could not be deserialized; otherwise the DTO is
                // turned back into the domain object.
                return syncProgressDTO?.ToSyncProgress();
            });
        }

        Task IProgressStorage.SaveSyncProgressAsync(WebCatalogSyncProgress progress)
        {
            return Task.Run(() =>
            {
                // Stored through the DTO so the step type is written as its code and the data set
                // as a flat entry array.
                mSettingsProvider.SetSettingValueJSON(StorageSettingKeys.Progress, WebCatalogSyncProgressDTO.FromSyncProgress(progress));
            });
        }

        Task<PreviewsSyncProgress> IProgressStorage.GetPreviewsSyncProgressAsync()
        {
            return Task.Run(() =>
            {
                PreviewsSyncProgress syncProgress = null;
                try
                {
                    // Stored as-is rather than through a DTO, so it is deserialized straight into
                    // PreviewsSyncProgress.
                    syncProgress = mSettingsProvider.TryGetSettingValueJSON<PreviewsSyncProgress>(StorageSettingKeys.PreviewsSyncProgress);
                }
                catch (JsonSerializationException ex)
                {
                    Log.Error(ex, "Error while deserializing PreviewsSyncProgress");
                }
                return syncProgress;
            });
        }

        Task<int> IProgressStorage.GetLastFixVersionAsync()
        {
            return Task.Run(() =>
            {
                // The result for a missing key is whatever TryGetIntValue returns; no default is
                // applied here.
                return mSettingsProvider.TryGetIntValue(StorageSettingKeys.FixVersion);
            });
        }

        Task IProgressStorage.SetLastFixVersionAsync(int version)
        {
            return Task.Run(() =>
            {
                mSettingsProvider.SetIntValue(StorageSettingKeys.FixVersion, version);
            });
        }

        Task IProgressStorage.SavePreviewsSyncProgressAsync(PreviewsSyncProgress progress)
        {
            return Task.Run(() =>
            {
                mSettingsProvider.SetSettingValueJSON(StorageSettingKeys.PreviewsSyncProgress, progress);
            });
        }

        Task IProgressStorage.ClearProgressAsync()
        {
            return Task.Run(() =>
            {
                // Clears both progress keys but leaves the fix version and the dedicated syncer in
                // place; ClearSyncerAsync removes the syncer separately.
                mSettingsProvider.DeleteSetting(StorageSettingKeys.Progress);
                mSettingsProvider.DeleteSetting(StorageSettingKeys.PreviewsSyncProgress);
            });
        }

        #endregion

        #region IDedicatedSyncerStorage

        Task<DedicatedSyncerInfo> IDedicatedSyncerStorage.GetDedicatedSyncerAsync(System.Threading.CancellationToken cancellation)
        {
            // The cancellation token goes only to Task.Run, so it can stop the read from starting
            // but does not interrupt one already running.
            return Task.Run(() =>
            {
                DedicatedSyncerInfo exportStatus = null;
                try
                {
                    exportStatus = mSettingsProvider.TryGetSettingValueJSON<DedicatedSyncerInfo>(StorageSettingKeys.DedicatedSyncer);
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
                mSettingsProvider.SetSettingValueJSON(StorageSettingKeys.DedicatedSyncer, dedicatedSyncer);
            });
        }

        Task IDedicatedSyncerStorage.ClearSyncerAsync()
        {
            return Task.Run(() =>
            {
                mSettingsProvider.DeleteSetting(StorageSettingKeys.DedicatedSyncer);
            });
        }

        #endregion
    }
}
