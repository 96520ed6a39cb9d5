/*
 * Shared sender for messages to a dedicated Cinema 4D instance. It configures
 * IntegrationMessageSenderBase with a Cinema 4D starter, a locator wrapper, a settings provider
 * and JSON messages, and it turns keep-alive off. Start also subscribes to StartNewCinema4D on the
 * message bus, so any component can ask for a new instance by posting that message.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Integration;
using Connecter.Services;
using sybelio.IO;

namespace Connecter.Components.Integration.Cinema4D {
  [Export(typeof(IApplicationComponent))]
  [Export(typeof(ICinema4DMessageSender))]
  [PartCreationPolicy(CreationPolicy.Shared)]
  internal class Cinema4DMessageSender : IntegrationMessageSenderBase, ICinema4DMessageSender {
    [ImportingConstructor]
    public Cinema4DMessageSender(IFileSystem fileSystem, ICinema4DLocator cinema4DLocator, IMessageDialog messageDialog,
        ISettingsDialog settingsDialog, IMultiButtonDialog multiButtonDialog, IFileBrowserDialog fileBrowserDialog, Cinema4DComponentSettingsProvider revitSettingsProvider,
        IPopupNotificationsQueue popupNotificationQueue, IBackgroundProcessesManager backgroundProcessesManager) : base(fileSystem, messageDialog, multiButtonDialog,
        fileBrowserDialog, popupNotificationQueue, new Cinema4DStarter(settingsDialog), new DedicatedCinema4DLocator(cinema4DLocator), revitSettingsProvider,
        backgroundProcessesManager,
        new DedicatedInstanceInfo("Cinema4D", "Cinema4D", Cinema4DComponentSettings.CliendGuid.ToString(), MessageFormat.JSON),
        DedicatedInstanceKeepAliveSettings.Disabled, null, null) {
    }

    public override void Start() {
      base.Start();
      // The handler is subscribed only after the base start-up has run.
      MessageBus.RegistedMessageHandler<StartNewCinema4D>(OnStartNewCinema4DMessageHandler);
    }

    private void OnStartNewCinema4DMessageHandler(StartNewCinema4D message) {
      // StarterAdditionalData may be null, as in the message the production plugin posts.
      StartNewInstance(message.StarterAdditionalData);
    }
  }

  /// <summary>
  /// Bus message that asks for a new dedicated Cinema 4D; it is filled in through an object
  /// initializer.
  /// </summary>
  internal class StartNewCinema4D : IMessage {
    public DedicatedCinema4DInstanceStarterAdditionalData StarterAdditionalData { get; set; }

    public StartNewCinema4D() {
    }
  }
}
