/*
 * Sets up the shared Revit message sender. The constructor hands Revit-specific starter, locator
 * and instance info to IntegrationMessageSenderBase, and Start then subscribes to a
 * start-new-Revit message and a plugin-installed event. MEF creates one shared instance that
 * serves both exported contracts.
 */
namespace Connecter.Components.Integration.Revit
{
    using System.ComponentModel.Composition;
    using sybelio.IO;
    using Extensibility;
    using Connecter.Integration;
    using Services;

    [Export(typeof(IApplicationComponent))]
    [Export(typeof(IRevitMessageSender))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class RevitMessageSender : IntegrationMessageSenderBase, IRevitMessageSender
    {
        /// <summary>
        /// The locator given to the base wraps both the Revit locator and the add-in installations
        /// provider. The instance info names Revit, passes RevitSettings.CliendGuid as a string and
        /// uses the JSON message format.
        /// </summary>
        [ImportingConstructor]
        public RevitMessageSender(
            IFileSystem fileSystem,
            IRevitLocator revitLocator,
            IMessageDialog messageDialog,
            IMultiButtonDialog multiButtonDialog,
            IFileBrowserDialog fileBrowserDialog,
            IRevitSettingsProvider revitSettingsProvider,
            IPopupNotificationsQueue popupNotificationQueue,
            IBackgroundProcessesManager backgroundProcessesManager,
            IRevitAddInInstallationsProvider revitAddInInstallationsLocator)
            : base(
                fileSystem, messageDialog, multiButtonDialog, fileBrowserDialog, popupNotificationQueue,
                new RevitStarter(), new DedicatedRevitLocator(revitLocator, revitAddInInstallationsLocator), revitSettingsProvider,
                backgroundProcessesManager, new DedicatedInstanceInfo("Revit", "Revit", RevitSettings.CliendGuid.ToString(), MessageFormat.JSON),
                DedicatedInstanceKeepAliveSettings.DefaultInParallel)
        {
        }

        public override void Start()
        {
            // The base startup runs before the handlers are registered on MessageBus.
            base.Start();

            MessageBus.RegistedMessageHandler<StartNewRevit>(OnStartNewRevitMessageHandler);
            MessageBus.RegisterEventHandler<RevitPluginInstalled>(OnRevitPluginInstalledDomainEventHandler);
        }

        void OnStartNewRevitMessageHandler(StartNewRevit message) => StartNewInstance(null);

        /// <summary>
        /// Marks the sender Available whatever the event holds.
        /// </summary>
        void OnRevitPluginInstalledDomainEventHandler(RevitPluginInstalled evnt)
        {
            Status = MessageSenderStatus.Available;
        }
    }
}
