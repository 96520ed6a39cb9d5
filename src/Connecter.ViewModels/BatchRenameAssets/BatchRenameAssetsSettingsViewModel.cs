/*
 * Loads the batch-rename settings from the parent's settings provider, falling back to defaults,
 * and mirrors ShowPreviews into that settings object so that SaveSettings writes back the current
 * choice. The constructor must load before syncing, because the sync reads Settings.
 */
using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.BatchRenameAssets
{
    internal class BatchRenameAssetsSettingsViewModel: BaseViewModel
    {
        private readonly BatchRenameAssetsViewModel mParent;

        #region Properties

        public BatchRenameAssetsSettings Settings { get; private set; }

        #region ShowPreviews

        private bool mShowPreviews;
        public bool ShowPreviews
        {
            get
            {
                return this.mShowPreviews;
            }
            set
            {
                if (this.mShowPreviews == value)
                {
                    return;
                }

                this.mShowPreviews = value;
                this.OnPropertyChanged("ShowPreviews"); // No C#6 syntax because we're targeting .NET 4.5

                // Writes straight into the shared settings object; nothing reaches the provider
                // until SaveSettings is called.
                this.Settings.ShowPreviews = this.mShowPreviews;
            }
        }

        #endregion

        #endregion

        public BatchRenameAssetsSettingsViewModel(BatchRenameAssetsViewModel parent)
        {
            this.mParent = parent;
            this.LoadSettings();
            this.SyncWithSettings();
        }

        internal void SaveSettings()
        {
            try
            {
                // Replaces the provider's whole settings object with this one.
                this.mParent.SettingsProvider.BatchRenameAssetsSettings = this.Settings;
            }
            catch (Exception exception)
            {
                // Logging runs on a thread-pool task, so the caller returns without waiting for
                // it.
                Task.Run(() => Log.Error(exception, "Error while saving settings"));
            }
        }

        private void LoadSettings()
        {
            try
            {
                this.Settings = this.mParent.SettingsProvider.BatchRenameAssetsSettings;
            }
            catch (Exception exception)
            {
                Task.Run(() => Log.Error(exception, "Error while getting settings"));
            }

            // Covers both a provider that returned null and one that threw, so Settings is never
            // null after loading.
            if (this.Settings == null)
            {
                this.Settings = new BatchRenameAssetsSettings();
            }
        }

        private void SyncWithSettings()
        {
            this.ShowPreviews = this.Settings.ShowPreviews;
        }
    }
}
