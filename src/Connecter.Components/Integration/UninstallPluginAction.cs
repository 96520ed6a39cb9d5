/*
 * Runs one uninstall of a set of plugin installations and tells the user how it went through popup
 * notifications. ExecuteAsync first queues an "uninstalling" popup, then hands the installations
 * to a new PluginInstaller, then maps the installer result to one final popup. A canceled result
 * ends with no further popup. Any exception thrown along the way is logged and reported as an
 * unexpected failure.
 */
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Linq;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Components.Integration {
    class UninstallPluginAction {
        private readonly IFileSystem mFileSystem;
        private readonly Connecter.ISettingsManager mSettingsManager;
        private readonly Connecter.IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IPluginInstallationsProvider mInstallationsProvider;
        private readonly IPluginInstallationNotificationsProvider mNotificationsProvider;

        /// <summary>
        /// Taken from the params object at construction, and passed to the installer exactly as
        /// given.
        /// </summary>
        private readonly IEnumerable<PluginInstallationInfo> mInstallations;

        public UninstallPluginAction(
            IFileSystem fileSystem,
            Connecter.ISettingsManager settingsManager,
            Connecter.IPopupNotificationsQueue popupNotificationsQueue,
            IPluginInstallationsProvider installationsProvider,
            IPluginInstallationNotificationsProvider notificationsProvider,
            UninstallPluginActionParams actionParams) {

            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mInstallationsProvider = installationsProvider;
            mNotificationsProvider = notificationsProvider;

            mInstallations = actionParams.Installations;
        }

        public async Task ExecuteAsync() {
            try {
                PushUninstallingPluginNotification();

                var installer = new PluginInstaller(mFileSystem, mSettingsManager, mInstallationsProvider);
                // ConfigureAwait(false) lets the rest of the method, including the popup pushes,
                // resume off the captured context on whatever thread the installer finishes on.
                var installerResult = await installer.UninstallPluginAsync(mInstallations).ConfigureAwait(false);

                ProcessUninstallResult(installerResult);

            } catch (Exception ex) {
                Log.Error(ex, "Error while uninstalling plugins");
                PushUninstallFailedNotification(PluginInstallStatus.FailedWithUnexpectedError);
            }
        }

        /// <summary>
        /// Picks the final popup. Canceled gives none, and a failed run as a whole gives the
        /// unexpected-error popup. If no per-folder result failed, the success popup is shown.
        /// </summary>
        private void ProcessUninstallResult(PluginInstallerResult installerResult) {
            if (installerResult.IsCanceled) {
                return;
            }

            if (installerResult.HasFailed) {
                PushUninstallFailedNotification(PluginInstallStatus.FailedWithUnexpectedError);
            } else {
                var uninstallResults = installerResult.PluginInstallResults;
                // Where is lazy, so this filter is evaluated again by Any and again inside the
                // logging task.
                var failedUninstallResults = uninstallResults.Where(r => r.HasFailed);
                if (failedUninstallResults.Any()) {
                    LogErrorsFromFailedResults(failedUninstallResults);

                    // With a single result, or when every result failed, the first result's status
                    // is shown. For example, three results with two failed give the
                    // partial-failure popup, while three with three failed report the status of
                    // the first.
                    if (uninstallResults.Count() == 1 || uninstallResults.All(r => r.HasFailed)) {
                        PushUninstallFailedNotification(uninstallResults.First().Status);
                    } else {
                        PushUninstallingInSomeFoldersFailed();
                    }
                } else {
                    PushUninstallSuccessfulNotification();
                }

            }
        }

        /// <summary>
        /// Logs on a thread-pool task that is not awaited, so the popup is pushed without waiting
        /// for the logging. The results are filtered again here, so passing all results or only the
        /// failed ones logs the same entries.
        /// </summary>
        private void LogErrorsFromFailedResults(IEnumerable<PluginInstallResult> uninstallResults) {
            Task.Run(() => {
                foreach (var failedResult in uninstallResults.Where(r => r.HasFailed)) {
                    Log.Error(failedResult.Exception, "Error while uninstalling plugin {0}", failedResult.Installation.PluginRootFolderFullPath);
                }
            });
        }

        private void PushUninstallingPluginNotification() {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UninstallingPluging());
        }

        private void PushUninstallSuccessfulNotification() {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UninstallSuccessful());
        }

        private void PushUninstallFailedNotification(PluginInstallStatus status) {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UninstallFailed(status));
        }

        private void PushUninstallingInSomeFoldersFailed() {
            mPopupNotificationsQueue.PushNotification(mNotificationsProvider.UninstallingInSomeFoldersFailed());
        }
    }

    /// <summary>
    /// Carries the installations to remove into UninstallPluginAction, and only the constructor can
    /// set the property.
    /// </summary>
    class UninstallPluginActionParams {
        public IEnumerable<PluginInstallationInfo> Installations { get; private set; }

        public UninstallPluginActionParams(IEnumerable<PluginInstallationInfo> installations) {
            Installations = installations;
        }
    }
}
