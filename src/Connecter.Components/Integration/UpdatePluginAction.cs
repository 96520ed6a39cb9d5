/*
 * Runs one update of plugin installations with the given extraction options and reports progress
 * and outcome through popup notifications. ExecuteAsync queues an "updating" popup, has a new
 * PluginInstaller update the installations, and turns the installer result into one final popup. A
 * canceled run gets no final popup. Any exception is logged and shown as a plain update failure.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using sybelio.IO;
using System.Linq;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration {
    class UpdatePluginAction {
        private readonly IFileSystem mFileSystem;
        private readonly Connecter.ISettingsManager mSettingsManager;
        private readonly Connecter.IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IPluginInstallationsProvider mInstallationsProvider;
        private readonly IPluginInstallationNotificationsProvider mNotificationsProvider;

        /// <summary>
        /// Supplies both the installations and the extraction options handed to the installer.
        /// </summary>
        private readonly UpdatePluginsActionParams mParams;

        public UpdatePluginAction(
            IFileSystem fileSystem,
            Connecter.ISettingsManager settingsManager,
            Connecter.IPopupNotificationsQueue popupNotificationsQueue,
            IPluginInstallationsProvider installationsProvider,
            IPluginInstallationNotificationsProvider notificationsProvider,
            UpdatePluginsActionParams prms) {

            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mInstallationsProvider = installationsProvider;
            mNotificationsProvider = notificationsProvider;

            mParams = prms;
        }

        public async Task ExecuteAsync() {
            try {

                PushUpdatingPluginNotification();

                var installer = new PluginInstaller(mFileSystem, mSettingsManager, mInstallationsProvider);
                // ConfigureAwait(false) means the result processing and popup pushes may run off
                // the captured context.
                var updateResults = await installer.UpdatePluginAsync(mParams.Installations, mParams.ExtractionOptions).ConfigureAwait(false);

                ProcessUpdateResults(updateResults);

            } catch (Exception ex) {
                Log.Error(ex, "Error while updating plugin");
                PushUpdatingPluginFailednotification();
            }
        }


        /// <summary>
        /// Cancel shows nothing, and a failed run shows the generic failure popup. Per-folder
        /// failures go to NotifyUserForFailedUpdatesAsync, and a run with none shows success. No
        /// per-result status or exception is logged or shown here.
        /// </summary>
        private void ProcessUpdateResults(PluginInstallerResult updateResult) {
            if (updateResult.IsCanceled) {
                return;
            }

            if (updateResult.HasFailed) {
                PushUpdatingPluginFailednotification();
            } else {
                if (updateResult.PluginInstallResults.Any(r => r.HasFailed)) {
                    NotifyUserForFailedUpdatesAsync(updateResult.PluginInstallResults);
                } else {
                    PushUpdatingPluginSuccessfulNotification();
                }
            }
        }

        /// <summary>
        /// Runs synchronously and is reached only when at least one result failed. One result, or
        /// all results failed, gives the plain failure popup. For example, four results with one
        /// failed give the partial-failure popup instead.
        /// </summary>
        private void NotifyUserForFailedUpdatesAsync(IEnumerable<PluginInstallResult> updateResults) {
            if (updateResults.Count() == 1 || updateResults.All(r => r.HasFailed)) {
                PushUpdatingPluginFailednotification();
            } else {
                PushUpdatingInSomeFoldersFailedNotification();
            }
        }

        private void PushUpdatingPluginNotification() {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UpdatingPlugin());
        }

        private void PushUpdatingPluginSuccessfulNotification() {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UpdatingSuccessful());
        }

        private void PushUpdatingPluginFailednotification() {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UpdatingFailed());
        }

        private void PushUpdatingInSomeFoldersFailedNotification() {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UpdatingInSomeFoldersFailed());
        }
    }
}
