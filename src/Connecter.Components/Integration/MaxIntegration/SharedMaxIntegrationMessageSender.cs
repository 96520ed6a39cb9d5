/*
 * Exposes through MEF one shared sender for the instance named "Global", and lets other components
 * ask it for extra instances over the message bus.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Components.Integration.MaxIntegration
{
    /// <summary>
    /// Shared creation means the container hands the same object to importers of both exported
    /// contracts.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IMaxIntegrationMessageSender))]
    [Export(typeof(IApplicationComponent))]
    class SharedMaxIntegrationMessageSender : SeperateInstanceMaxMessageSender
    {
        [ImportingConstructor]
        public SharedMaxIntegrationMessageSender(IFileSystem fileSystem, IMessageDialog messageDialog, ISettingsDialog settingsDialog, IMultiButtonDialog multiButtonDialog, IFileBrowserDialog fileBrowserDialog, IPopupNotificationsQueue popupNotificationQueue, IBackgroundProcessesManager backgroundProcessesManager)
            : base(fileSystem, messageDialog, settingsDialog, multiButtonDialog, fileBrowserDialog, popupNotificationQueue, backgroundProcessesManager, "Global", "Global Instance", null)
        {
        }

        public override void Start()
        {
            base.Start();
            MessageBus.RegistedMessageHandler<StartNewMax>(this.OnStartNewMaxMessageHandler);
        }

        void OnStartNewMaxMessageHandler(StartNewMax message)
        {
            // The message itself is passed on only when dev options were asked for; otherwise
            // StartNewInstance gets null.
            if (message.AddDevOptions)
            {
                this.StartNewInstance(message);
            }
            else
            {
                this.StartNewInstance(null);
            }
        }
    }
}
