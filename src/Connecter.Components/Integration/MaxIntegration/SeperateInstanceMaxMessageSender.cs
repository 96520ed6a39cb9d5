/*
 * Builds a message sender bound to one dedicated Max instance by handing the integration base a
 * fixed set of collaborators. These are a process starter driven by the settings dialog, a
 * locator, Max integration settings, the XML message format, and a keep-alive policy kept in sync
 * with messages. Callers supply only the dialogs and services, the instance name and description,
 * and the auto-stop settings.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Integration;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    class SeperateInstanceMaxMessageSender : IntegrationMessageSenderBase, IMaxIntegrationMessageSender
    {
        /// <summary>
        /// Both limits are used only for the keep-alive settings built in the constructor below.
        /// </summary>
        const int MaxFailedKeepAliveCount = 3;
        const int KeepAliveIntervalInSeconds = 60;

        public SeperateInstanceMaxMessageSender(IFileSystem fileSystem, IMessageDialog messageDialog, ISettingsDialog settingsDialog, IMultiButtonDialog multiButtonDialog, IFileBrowserDialog fileBrowserDialog, IPopupNotificationsQueue popupNotificationQueue, IBackgroundProcessesManager backgroundProcessesManager, string name, string description, AutoStopSettings autoStopSettings) : base(fileSystem, messageDialog, multiButtonDialog, fileBrowserDialog, popupNotificationQueue, new MaxProcessStarter(settingsDialog), new MaxLocator(), new MaxIntegrationSettings(), backgroundProcessesManager, new DedicatedInstanceInfo("3ds Max", name, null, MessageFormat.XML), new DedicatedInstanceKeepAliveSettings(DedicatedInstnaceKeepAliveMode.InSyncWithMessages, MaxFailedKeepAliveCount, KeepAliveIntervalInSeconds), autoStopSettings, description)
        {
        }
    }
}
