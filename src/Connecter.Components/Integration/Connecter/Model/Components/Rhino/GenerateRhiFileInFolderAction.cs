/*
 * Lets the user pick a folder, writes a Rhino plugin installer named RhinoPlugin.rhi into it
 * through the injected generator, then opens that file in the file explorer by way of the
 * dispatcher service. Each step awaits the one before it, so the explorer is only opened after
 * generation has finished. Any exception raised by the dialog, the generator or the dispatched
 * work is logged and shown as a popup notification, and is not passed on to the caller.
 */
using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.Model.Components.Rhino
{
    internal class GenerateRhiFileInFolderAction
    {
        readonly IRhiGenerator mRhiGenerator;
        readonly IDispatcherService mDispatcherService;
        readonly IFolderBrowserDialog mFolderBrowserDialog;
        readonly IPopupNotificationsQueue mPopupNotificationQueue;

        public GenerateRhiFileInFolderAction(IRhiGenerator rhiGenerator, IDispatcherService dispatcherService, IFolderBrowserDialog folderBrowserDialog, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mRhiGenerator = rhiGenerator;
            mDispatcherService = dispatcherService;
            mFolderBrowserDialog = folderBrowserDialog;
            mPopupNotificationQueue = popupNotificationsQueue;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                // Get directory location from user input
                DirectoryPath directoryPath = await mFolderBrowserDialog.BrowseForFolderAsync("Select folder").ConfigureAwait(false);
                // A null or empty folder path ends the method quietly, with no file written and no
                // notification.
                if (directoryPath.IsNotNullOrEmpty())
                {
                    // Get a file path for the plugin installer
                    var filePath = directoryPath.GetFilePath("RhinoPlugin.rhi");

                    // Call the RhiGenerator to generate the installer file
                    await mRhiGenerator.GenerateRhiAsync(filePath).ConfigureAwait(false);

                    // Reveal the generated file in the file explorer
                    await mDispatcherService.SendWorkAsync(
                        () => WindowsUtils.OpenFileInExplorer(filePath.FullPath), System.Windows.Threading.DispatcherPriority.Normal).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while installing Rhino Plugin");
                // After ConfigureAwait(false) this may run off the calling thread, so the queue is
                // reached directly rather than through the dispatcher.
                mPopupNotificationQueue.PushNotificationWithIcon("Error while installing Rhino plugin", "MessageDialogErrorIconGeometry");
            }
        }
    }
}
