/*
 * Installs a plugin into one or more application plugins folders, either located automatically or
 * picked by the user, and reports the outcome through popup notifications and question dialogs.
 * ExecuteAsync chooses the auto or manual path from the action parameters. The auto path locates
 * folders and, when several are found, asks whether to use all of them or to choose one. Every
 * path ends in InstallAsync, which keeps only folders that exist, runs a PluginInstaller with the
 * parameters' plugin data and extraction options, and passes the result to
 * ProcessInstallResultAsync. An optional failure callback lets the single-folder auto path fall
 * back to offering a manual install instead of only showing a failure notification.
 */
using Connecter.IO;
using Connecter.Services;
using sybelio.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Connecter.Components.Integration
{
    /// <summary>
    /// One instance serves one install request, and all collaborators and the request parameters
    /// are fixed at construction.
    /// </summary>
    internal class InstallPluginAction
    {
        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly ISettingsManager mSettingsManager;
        private readonly IFolderBrowserDialog mFolderBrowserDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationsQueue;
        private readonly IPluginInstallationsProvider mInstallationsProvider;
        private readonly IApplicationPluginsFoldersLocator mAppPluginsFoldersLocator;
        private readonly IPluginInstallationNotificationsProvider mNotificationsProvider;
        private readonly IApplicationPluginsFolderValidator mApplicationPluginsFolderValidator;
        /// <summary>
        /// Supplies the install mode, failure mode, plugin data and extraction options, which are
        /// read by ExecuteAsync, InstallAsync and OnAutoInstallFailedAsync.
        /// </summary>
        private readonly InstallPluginActionParams mParams;

        public InstallPluginAction(
            IFileSystem fileSystem,
            IMessageDialog messageDialog,
            ISettingsManager settingsManager,
            IFolderBrowserDialog folderBrowserDialog,
            IApplicationPluginsFoldersLocator pluginFoldersLocator,
            IPopupNotificationsQueue popupNotificationsQueue,
            IPluginInstallationsProvider installationsProvider,
            IPluginInstallationNotificationsProvider notificationsProvider,
            IApplicationPluginsFolderValidator applicationPluginsFolderValidator,
            InstallPluginActionParams actionParams)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mSettingsManager = settingsManager;
            mFolderBrowserDialog = folderBrowserDialog;
            mAppPluginsFoldersLocator = pluginFoldersLocator;
            mPopupNotificationsQueue = popupNotificationsQueue;
            mInstallationsProvider = installationsProvider;
            mNotificationsProvider = notificationsProvider;
            mApplicationPluginsFolderValidator = applicationPluginsFolderValidator;
            mParams = actionParams;
        }

        public async Task ExecuteAsync()
        {
            // Any mode other than Auto is handled as a manual install.
            if (mParams.InstallMode == PluginInstallMode.Auto)
            {
                await AutoInstallAsync().ConfigureAwait(false);
            }
            else
            {
                await ManualInstallAsync().ConfigureAwait(false);
            }
        }

        private async Task AutoInstallAsync()
        {
            // The count picks the branch: zero folders counts as a failed auto install, one folder
            // is installed directly, and two or more prompt the user.
            var appPluginsFolderPaths = mAppPluginsFoldersLocator.Locate();

            if (appPluginsFolderPaths.Count() == 0)
            {
                await OnAutoInstallFailedAsync().ConfigureAwait(false);
            }
            else if (appPluginsFolderPaths.Count() == 1)
            {
                // Only this call passes the failure callback, so a failed or partly failed install
                // into the single located folder leads to OnAutoInstallFailedAsync rather than a
                // plain failure notification.
                await InstallAsync(appPluginsFolderPaths, onInstallFailedAsync: OnAutoInstallFailedAsync).ConfigureAwait(false);
            }
            else
            {
                await HandleMultipleInstallationsFoundAsync(appPluginsFolderPaths).ConfigureAwait(false);
            }
        }

        private async Task ManualInstallAsync() => await InstallToUserSelectedFolderAsync().ConfigureAwait(false);

        private async Task HandleMultipleInstallationsFoundAsync(IEnumerable<DirectoryPath> appPluginsFolderPaths)
        {
            var yesText = "Yes";
            var noText = "Select installation";
            var cancelText = "Cancel";
            var message = mNotificationsProvider.MultipleInstallationFoundMessage;

            // Yes installs into every located folder, and any other answer, Cancel included, opens
            // the folder picker.
            var result = await mMessageDialog.ShowQuestionAsync(message, yesText, noText, showCancel: true, cancelButtonCaption: cancelText).ConfigureAwait(false);

            if (result == MessageDialogResult.Yes)
            {
                // No failure callback is passed here, so failures are reported only with
                // notifications.
                await InstallAsync(appPluginsFolderPaths).ConfigureAwait(false);
            }
            else
            {
                await InstallToUserSelectedFolderAsync().ConfigureAwait(false);
            }
        }

        private async Task InstallToUserSelectedFolderAsync()
        {
            // The path is null when the user closes the picker without choosing Ok, and in that
            // case nothing is installed.
            var appPluginsFolderPath = await AskUserToSelectPluginsFolderAsync().ConfigureAwait(false);

            if (appPluginsFolderPath.IsNotNullOrEmpty())
            {
                var installToFolder = false;
                // A folder that fails validation is still used if the user confirms it. No or
                // Cancel leaves installToFolder false, and the method ends without installing.
                var isValid = mApplicationPluginsFolderValidator.Validate(appPluginsFolderPath);
                if (isValid)
                {
                    installToFolder = true;
                }
                else
                {
                    var yesText = "Yes";
                    var noText = "No";
                    var cancelText = "Cancel";
                    var message = "This doesn’t appear to be a valid plugins folder.\n\nInstall anyway?";

                    var result = await mMessageDialog.ShowQuestionAsync(message, yesText, noText, showCancel: true, cancelButtonCaption: cancelText).ConfigureAwait(false);
                    if (result == MessageDialogResult.Yes)
                    {
                        installToFolder = true;
                    }
                }
                if (installToFolder)
                {
                    // No failure callback is passed, so a failed manual install ends with a
                    // notification. This also keeps the fallback started from
                    // OnAutoInstallFailedAsync from leading to another prompt.
                    await InstallAsync(new DirectoryPath[] { appPluginsFolderPath }).ConfigureAwait(false);
                }
            }
        }

        private async Task InstallAsync(IEnumerable<DirectoryPath> appPluginsFolderPaths, Func<Task> onInstallFailedAsync = null)
        {
            // The installing notification is pushed before the folders are checked, so it appears
            // even when the method returns early because no folder exists.
            PushInstallingPluginNotification();

            var pluginInstaller = new PluginInstaller(mFileSystem,
                                                      mSettingsManager,
                                                      mInstallationsProvider);

            // Folders that no longer exist are dropped. For example, with two located folders
            // where one was deleted, only the remaining one is installed into. ToArray
            // materialises the filter so the checks below don't call DirectoryExists again.
            var appPluginsFoldersToInstallIn = appPluginsFolderPaths.Where(p => mFileSystem.DirectoryExists(p)).ToArray();
            if (appPluginsFoldersToInstallIn.IsEmpty())
            {
                PushFolderNotFoundNotification(appPluginsFoldersToInstallIn.Count());
                return;
            }

            // A new PluginInstaller is created on each call, using the file system, the settings
            // and the installations provider.
            var installResult = await pluginInstaller.InstallPluginAsync(appPluginsFoldersToInstallIn,
                                                                         mParams.PluginData,
                                                                         mParams.ExtractionOptions).ConfigureAwait(false);

            await ProcessInstallResultAsync(installResult, onInstallFailedAsync).ConfigureAwait(false);
        }

        private async Task ProcessInstallResultAsync(PluginInstallerResult installResult, Func<Task> onInstallFailedAsync)
        {
            // A canceled install is silent, and no success or failure notification follows.
            if (installResult.IsCanceled)
            {
                return;
            }
            if (installResult.HasFailed)
            {
                if (onInstallFailedAsync != null)
                {
                    await onInstallFailedAsync().ConfigureAwait(false);
                }
                else
                {
                    PushInstallFailedNotification();
                }
            }
            else
            {
                var pluginInstallResults = installResult.PluginInstallResults;

                // One unsuccessful per-folder result is enough to make the install not fully
                // successful, while an empty result list counts as success. For example, three
                // folders with one failure and no callback push the some-folders-failed
                // notification, and one folder with one failure pushes the plain failed
                // notification.
                if (pluginInstallResults.All(r => r.IsSuccessful))
                {
                    PushInstallSuccessfulNotification();
                }
                else
                {
                    if (onInstallFailedAsync != null)
                    {
                        await onInstallFailedAsync().ConfigureAwait(false);
                    }
                    else
                    {
                        if (pluginInstallResults.Count() == 1)
                        {
                            PushInstallFailedNotification();
                        }
                        else
                        {
                            PushInstallToSomeFoldersFailed();
                        }
                    }
                }
            }
        }

        private void PushInstallingPluginNotification() => mPopupNotificationsQueue.PushNotification(mNotificationsProvider.InstallingPlugin());

        private void PushInstallSuccessfulNotification()  => mPopupNotificationsQueue.PushNotification(mNotificationsProvider.InstallSuccessful());

        private void PushInstallFailedNotification() => mPopupNotificationsQueue.PushNotification(mNotificationsProvider.InstallingFailed());

        private void PushInstallToSomeFoldersFailed() => mPopupNotificationsQueue.PushNotification(mNotificationsProvider.InstallingInSomeFoldersFailed());

        private void PushFolderNotFoundNotification(int folderCount) => mPopupNotificationsQueue.PushNotification(ErrorMessages.GetInstallFailedFolderMissing(folderCount));

        private async Task OnAutoInstallFailedAsync()
        {
            // In the ask-user mode only Yes starts the manual path, and No or Cancel end without
            // any notification. Any other failure mode just pushes the failed notification.
            if (mParams.FailureMode == PluginInstallFailureMode.AskUserToIstallManually)
            {
                var result = await mMessageDialog.ShowQuestionAsync("Connecter was unable to install the plugin.\n\nDo you want to install is manually?",
                                                                                "Yes",
                                                                                "No",
                                                                                showCancel: true, cancelButtonCaption: "Cancel").ConfigureAwait(false);

                if (result == MessageDialogResult.Yes)
                {
                    await ManualInstallAsync().ConfigureAwait(false);
                }
            }
            else
            {
                PushInstallFailedNotification();
            }
        }

        /// <summary>
        /// Wraps the folder browser, returning the chosen directory on Ok and null for any other
        /// choice.
        /// </summary>
        private async Task<DirectoryPath> AskUserToSelectPluginsFolderAsync()
        {
            DirectoryPath folderPath = null;

            var options = new FolderBrowserDialogOptions("Select plugins folder");
            var result = await mFolderBrowserDialog.ShowDialogAsync(options).ConfigureAwait(false);

            if (result.UserChoice == DialogUserChoice.Ok)
            {
                folderPath = result.DirectoryPath;
            }

            return folderPath;
        }
    }
}
