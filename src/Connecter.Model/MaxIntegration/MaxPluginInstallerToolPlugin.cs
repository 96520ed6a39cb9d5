/*
 * Offers a three-button dialog for the 3ds Max script integration: show the installed version,
 * reinstall the script bundled in the resources, or install a script package from a zip file the
 * user picks. Run builds and opens the dialog, and each button runs its own action. Every action
 * catches its own exceptions, logs them and reports them through a message or a popup
 * notification, because the actions and Run return void and an escaping exception would reach no
 * caller. Both install actions push an "installing" popup first and then one with the result.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Connecter.Extensibility;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model.Properties;
using Connecter.Services;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.Model.MaxIntegration
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export(typeof (IToolPlugin))]
    class MaxPluginInstallerToolPlugin : ToolPluginBase
    {
        /// <summary>
        /// Used both as the tool name given to the base class and as the dialog caption.
        /// </summary>
        private const string Title = "3ds Max Plugin Installer";

        private readonly IFileSystem mFileSystem;
        private readonly IMessageMediator mMessageMediator;
        private readonly IFileBrowserDialog mFileBrowserDialog;
        private readonly IMultiButtonDialog mMultiButtonDialog;
        private readonly IPopupNotificationsQueue mPopupNotificationQueue;

        [ImportingConstructor]
        public MaxPluginInstallerToolPlugin(IFileSystem fileSystem,
                                     IMessageMediator messageMediator,
                                     IFileBrowserDialog fileBrowserDialog,
                                     IMultiButtonDialog multiButtonDialog,
                                     IPopupNotificationsQueue popupNotificationQueue)
            : base(Title, ToolPluginAvailability.Always)
        {
            mFileSystem = fileSystem;
            mMessageMediator = messageMediator;
            mFileBrowserDialog = fileBrowserDialog;
            mMultiButtonDialog = multiButtonDialog;
            mPopupNotificationQueue = popupNotificationQueue;
        }

        /// <summary>
        /// The override returns void, so the catch here is the only place where a failure while
        /// building or showing the dialog is logged.
        /// </summary>
        public async override void Run()
        {
            try
            {
                await ShowActionsDialogAsync();
            }
            catch(Exception e)
            {
                Log.Error(e, "Error while showing dialog");
            }
        }

        private async Task ShowActionsDialogAsync()
        {
            // Buttons are cleared first because the dialog is injected and may still hold buttons
            // from an earlier show; without this each Run would add three more.
            mMultiButtonDialog.ClearButtons();
            mMultiButtonDialog.Caption = Title;
            mMultiButtonDialog.CloseOnButtonClick = true;
            mMultiButtonDialog.AddButton("Version", ShowVersionInfo);
            mMultiButtonDialog.AddButton("Reinstall plugin", ReinstallPlugin);
            mMultiButtonDialog.AddButton("Install New Version", InstallNewVersion);

            await mMultiButtonDialog.ShowDialogAsync();
        }

        private void ShowVersionInfo()
        {
            try
            {
                var installer = new MaxScriptInstaller(mFileSystem);
                // The Manifest is read only in the final branch, where the status is neither
                // NotInstalled nor Corrupted.
                var info = installer.GetInstallationInfo(MaxIntegrationSettings.ScriptInstallationDirectory);

                var message = "";

                if (info.Status == InstallationStatus.NotInstalled)
                {
                    message = "Script is not available";
                }
                else if (info.Status == InstallationStatus.Corrupted)
                {
                    message = "This installation is corrupted. Try to reinstall";
                }
                else
                {
                    message = $"Version: {info.Manifest.Version}";
                }

                mMessageMediator.SendShowInfoMessageAsync(message);
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while showing plugin version");
                mMessageMediator.SendShowErrorMessageAsync("Error while showing plugin version");
            }
        }

        private void ReinstallPlugin()
        {
            try
            {
                PushInstallingPluginNotification();

                var installer = new MaxScriptInstaller(mFileSystem);
                // Installs the script from the embedded resources, with a manifest that carries
                // MaxIntegrationSettings.CurrentVersion.
                var installResult = installer.Install(MaxIntegrationSettings.ScriptInstallationDirectory,
                                                      Resources.ConnecterScript,
                                                      new ScriptManifest(MaxIntegrationSettings.CurrentVersion));

                // Only Failed counts as a failure; any other result is reported as success.
                if (installResult == MaxScriptInstallResult.Failed)
                {
                    PushErrorWhileInstalingPlugin();   
                }
                else
                {
                    PushInstallSuccessfulNotification();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while reinstalling plugin");
                mMessageMediator.SendShowErrorMessageAsync("Error while reinstalling plugin");
            }
        }
        
        /// <summary>
        /// async void because it is passed as a button callback; the try block also covers the
        /// awaited file browse.
        /// </summary>
        private async void InstallNewVersion()
        {
            try
            {
                mFileBrowserDialog.FitlerByExtensions("Archive", ".zip");
                var pluginPath = await mFileBrowserDialog.BrowseForFileAsync("Select plugin");

                // A null or empty path means no file was chosen, and the method returns without
                // showing any notification.
                if(string.IsNullOrEmpty(pluginPath))
                {
                    return;
                }

                PushInstallingPluginNotification();

                var pluginFilePath = FilePath.Create(pluginPath);
                var installer = new MaxScriptInstaller(mFileSystem);
                var result = installer.InstallPackage(MaxIntegrationSettings.ScriptIntegrationDirectory, 
                                                             pluginFilePath);
        
                // CorruptedPackage gets its own message, Failed gets the generic error, and any
                // other result counts as success.
                if (result == MaxScriptPackageInsallResult.CorruptedPackage)
                {
                    mPopupNotificationQueue.PushNotification("ERROR WHILE INSTALLING MAX PLUGIN", "This plugin package is corrupted");
                }
                else if (result == MaxScriptPackageInsallResult.Failed)
                {
                    PushErrorWhileInstalingPlugin();   
                }
                else
                {
                    PushInstallSuccessfulNotification(); 
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Error while installing new version for max plugin script");
                // Errors here are reported through a popup, whereas ReinstallPlugin uses an error
                // message.
                mPopupNotificationQueue.PushNotification("ERROR WHILE INSTALLING PLUGIN");
            }
        }

        private void PushErrorWhileInstalingPlugin()
        {
            mPopupNotificationQueue.PushNotification("ERROR WHILE INSTALLING MAX PLUGIN");
        }

        private void PushInstallingPluginNotification()
        {
            mPopupNotificationQueue.PushNotification("INSTALLING MAX PLUGIN...");
        }

        private void PushInstallSuccessfulNotification()
        {
            mPopupNotificationQueue.PushNotification("MAX PLUGIN INSTALLED SUCCESSFULY");    
        }
    }
}
