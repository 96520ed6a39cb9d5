/*
 * Adds a 3ds Max integration tool that opens a dialog with three actions on the plugin: show its
 * version, reinstall it, or install a new version from a chosen zip archive. Run shows the dialog,
 * and each button handler calls IMaxPluginInstaller. The handlers catch their own failures, log
 * them and report them with an error dialog or a popup notification, because as void or async void
 * callbacks they have no caller to pass exceptions to.
 */
namespace Connecter.Components.Integration.MaxIntegration
{
    using Connecter.Extensibility.Integration;
    using Connecter.Services;
    using System;
    using System.ComponentModel.Composition;
    using System.IO.Compression;
    using Connecter.Extensibility;
    using Connecter.IO;
    using sybelio.Diagnostics;

    /// <summary>
    /// The NonShared policy gives each import its own plugin object.
    /// </summary>
    [Export(typeof(IIntegrationPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class MaxPluginInstallerToolPlugin : IntegrationPluginBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IMaxPluginInstaller mMaxPluginInstaller;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;

        [ImportingConstructor]
        public MaxPluginInstallerToolPlugin(IMessageDialog messageDialog, IFileBrowserDialog fileBrowserDialog, IMultiButtonDialog multiButtonDialog, IMaxPluginInstaller maxPluginInstaller, IPopupNotificationsQueue popupNotificationQueue)
            : base("3ds Max Integration Installer", PluginAvailability.Enabled, IntegrationPluginGroups.Max, 80)
        {
            mMessageDialog = messageDialog;
            mFileBrowserDialog = fileBrowserDialog;
            mMultiButtonDialog = multiButtonDialog;
            mMaxPluginInstaller = maxPluginInstaller;
            mPopupNotificationQueue = popupNotificationQueue;
        }

        /// <summary>
        /// Run is async void to fit the base's void Run. The try/catch is needed because an
        /// exception that escapes an async void method cannot be observed by the caller.
        /// </summary>
        public override async void Run()
        {
            try
            {
                await ShowActionsDialogAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing dialog");
            }
        }

        private async System.Threading.Tasks.Task ShowActionsDialogAsync()
        {
            // CloseOnButtonClick makes a single button press end the dialog.
            var multiButtonDialogOptions = new MultiButtonDialogOptions()
            {
                Caption = "3ds Max Integration Installer",
                CloseOnButtonClick = true
            };
            multiButtonDialogOptions.AddButton("Version", ShowVersion);
            multiButtonDialogOptions.AddButton("Reinstall plugin", ReinstallPlugin);
            multiButtonDialogOptions.AddButton("Install New Version", InstallNewVersion);
            await mMultiButtonDialog.ShowDialogAsync(multiButtonDialogOptions).ConfigureAwait(false);
        }

        private void ShowVersion()
        {
            try
            {
                var integrationVersion = mMaxPluginInstaller.IntegrationVersion;
                // ShowInfoAsync is started but not awaited, so only exceptions thrown while
                // reading the version or starting the call reach the catch below.
                mMessageDialog.ShowInfoAsync($"{"Version"}: {integrationVersion}");
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing plugin version");
                mMessageDialog.ShowErrorAsync("Error while showing plugin version");
            }
        }

        /// <summary>
        /// Async void so it can be passed as a button callback. Failures are logged and shown as a
        /// popup rather than rethrown.
        /// </summary>
        private async void ReinstallPlugin()
        {
            try
            {
                await mMaxPluginInstaller.ReinstallPluginAsync().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reinstalling max plugin");
                mPopupNotificationQueue.PushNotification("ERROR WHILE REINSTALLING PLUGIN");
            }
        }

        private async void InstallNewVersion()
        {
            try
            {
                // The filter limits the choice to zip archives.
                var filePath = await mFileBrowserDialog.BrowseForFileAsync("Select plugin", new DialogFilesFilter("Archive", FileExtensions.ZIP)).ConfigureAwait(false);
                // Returns without installing when the returned path is null or empty. Only a
                // non-empty path reaches the installer.
                if (!filePath.IsNotNullOrEmpty()) return;

                await mMaxPluginInstaller.InstallNewVersionAsync(filePath).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while installing new version for max plugin script");
                mPopupNotificationQueue.PushNotification("ERROR WHILE INSTALLING PLUGIN");
            }
        }
    }
}
