using System;
using System.Threading.Tasks;
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Services;

namespace Connecter.Model.Components.Rhino
{
    /// <summary>
    /// Installs the Rhino plug-in without asking for a folder: the .rhi installer is written to
    /// the temporary data directory and opened with its default program, Rhino's package
    /// installer, which installs it into every Rhino version it finds.
    /// </summary>
    internal class AutoInstallRhinoPluginAction
    {
        readonly IRhiGenerator mRhiGenerator;
        readonly ISettingsManager mSettingsManager;
        readonly IDispatcherService mDispatcherService;
        readonly IPopupNotificationsQueue mPopupNotificationQueue;

        public AutoInstallRhinoPluginAction(IRhiGenerator rhiGenerator, ISettingsManager settingsManager, IDispatcherService dispatcherService, IPopupNotificationsQueue popupNotificationsQueue)
        {
            mRhiGenerator = rhiGenerator;
            mSettingsManager = settingsManager;
            mDispatcherService = dispatcherService;
            mPopupNotificationQueue = popupNotificationsQueue;
        }

        public async Task ExecuteAsync()
        {
            try
            {
                var filePath = mSettingsManager.TemporaryDataDirectory.GetFilePath(RhinoIntegrationSettings.RHIFileName);

                await mRhiGenerator.GenerateRhiAsync(filePath).ConfigureAwait(false);

                await mDispatcherService.SendWorkAsync(
                    () => WindowsUtils.TryOpenFileWithDefaultProgram(filePath), System.Windows.Threading.DispatcherPriority.Normal).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Error while installing Rhino Plugin");
                mPopupNotificationQueue.PushNotificationWithIcon("Error while installing Rhino plugin", "MessageDialogErrorIconGeometry");
            }
        }
    }
}
