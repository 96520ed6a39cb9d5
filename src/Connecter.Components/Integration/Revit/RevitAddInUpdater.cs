/*
 * Brings installed Revit add-ins up to the version reported by the settings provider. The
 * installations provider lists the installations. Each one whose version compares lower than the
 * current version is rewritten from the supplied add-in bytes by an install action that replaces
 * the existing installation. The outcomes of those attempts are gathered into one popup: a short
 * success message or a longer failure notice.
 */
using sybelio.IO;
using System;
using System.Collections.Generic;
using sybelio;
using sybelio.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Integration.Revit
{
    internal class RevitAddInUpdater
    {
        private readonly IFileSystem mFileSystem;
        private readonly ISettingsManager mSettingsManager;
        private readonly IRevitSettingsProvider mSettingsProvider;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IRevitAddInInstallationsProvider mRevitAddInInstallationsProvider;

        public RevitAddInUpdater(IFileSystem fileSystem, ISettingsManager settingsManager,
            IRevitSettingsProvider settingsProvider, IPopupNotificationsQueue popupNotificationsQueue,
            IRevitAddInInstallationsProvider revitAddInInstallationsProvider)
        {
            mFileSystem = fileSystem;
            mSettingsManager = settingsManager;
            mSettingsProvider = settingsProvider;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mRevitAddInInstallationsProvider = revitAddInInstallationsProvider;
        }

        public Task<bool> HasAddInsToUpdateAsync()
        {
            return HasOlderInstallationsAsync(mSettingsProvider.Version);
        }

        /// <summary>
        /// Stops at the first installation whose version is lower. An empty list, or one where
        /// every version is equal or newer, gives false.
        /// </summary>
        public async Task<bool> HasOlderInstallationsAsync(VersionInfo relativeToVersion)
        {
            var installations = await mRevitAddInInstallationsProvider.GetInstallationsAsync().ConfigureAwait(false);
            foreach (var i in installations)
            {
                if (i.Version < relativeToVersion)
                    return true;
            }

            return false;
        }

        public async Task UpdateInstalledAddInsAsync(byte[] revitAddInBytes)
        {
            // Any exception from listing or updating is logged here and not rethrown, so the
            // returned task completes normally.
            try
            {
                var installations = await mRevitAddInInstallationsProvider.GetInstallationsAsync().ConfigureAwait(false);
                // With no installations at all, nothing is updated and no popup appears.
                if (installations.Any())
                {
                    await UpdateInstalledAddInsAsync(revitAddInBytes, installations).ConfigureAwait(false);
                }
            }
            catch(Exception e)
            {
                Log.Error(e, "Error while updating revit addins");
            }
        }

        private async Task UpdateInstalledAddInsAsync(byte[] revitAddInBytes, IEnumerable<RevitAddInInstallationInfo> installations)
        {
            var installResults = new List<InstallRevitAddInResult>();
            foreach (var installation in installations)
            {
                // Each installation is handled on its own. One that throws is logged and skipped,
                // adds no result, and the loop goes on to the next.
                try
                {
                    // Example: with current version 2.0 and installations at 1.5 and 2.0, only the
                    // 1.5 one is updated and gives a result.
                    if (installation.Version < mSettingsProvider.Version)
                    {
                        var installResult = await UpdateInstalledAddInAsync(revitAddInBytes, installation).ConfigureAwait(false);
                        installResults.Add(installResult);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Error while updating revit addin installation {0}", installation.ToString());
                }
            }

            // If nothing was older, or every attempt threw, the list is empty and no popup is
            // pushed.
            if (installResults.Any())
            {
                ProcessInstallResults(installResults);
            }
        }

        private async Task<InstallRevitAddInResult> UpdateInstalledAddInAsync(byte[] revitAddInBytes, RevitAddInInstallationInfo installation)
        {
            // The action is given the installation's own add-ins directory and told to replace the
            // existing installation there.
            var action = new InstallRevitAddInAction(
                mFileSystem,
                mSettingsManager,
                mRevitAddInInstallationsProvider,
                new InstallRevitAddInActionParams(revitAddInBytes,
                    installation.RevitAddInsDirectoryPath, 
                    RevitAddInInstallOptions.ReplaceExistingInstallation
                ));

            return await action.ExecuteAsync().ConfigureAwait(false);
        }

        private void ProcessInstallResults(IEnumerable<InstallRevitAddInResult> installResults)
        {
            // A single result with any status other than Success turns the whole outcome into the
            // failure notice.
            var allSuccessful = installResults.All(r => r.Status == InstallRevitAddInStatus.Success);
            if (allSuccessful)
            {
                // The success message names the current settings version and shows for 5 seconds.
                mPopupNotificationsQueue.PushNotification(PopupNotificationMessages.Revit.RevitPluginUpdatedTo(mSettingsProvider.Version), TimeSpan.FromSeconds(5));
            }
            else
            {
                // The failure notice shows for 20 seconds, with the plugin's UI location and an
                // error icon geometry name.
                mPopupNotificationsQueue.PushNotification(
                    "Updating Plugin failed",
                    RevitSettings.RevitInstallerToolPluginLocationInUI,
                    @"MessageDialogErrorIconGeometry",
                    TimeSpan.FromSeconds(20));
            }
        }
    }
}
