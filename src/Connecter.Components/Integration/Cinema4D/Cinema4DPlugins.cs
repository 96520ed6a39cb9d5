/*
 * Integration plugins that open a dedicated Cinema 4D by posting StartNewCinema4D, which
 * Cinema4DMessageSender handles. The production plugin starts as NotAvailable and is switched to
 * Enabled during Initialize. The development plugin is visible only while internal features are
 * on. Its request asks for the settings dialog to be shown.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Threading;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Services;
using sybelio.Diagnostics;

namespace Connecter.Components.Integration.Cinema4D {

  [Export(typeof(IIntegrationPlugin))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  internal class Cinema4DDedicatedInstanceToolPlugin : IntegrationPluginBase {
    private readonly IDispatcherService mDispatcherService;
    private readonly ICinema4DIntegrationInstaller mCinema4DIntegrationInstaller;

    [ImportingConstructor]
    public Cinema4DDedicatedInstanceToolPlugin(IDispatcherService dispatcherService, ICinema4DIntegrationInstaller cinema4DIntegrationInstaller)
        : base("Dedicated Cinema4D", PluginAvailability.NotAvailable, IntegrationPluginGroups.Cinema4D, 95) {
      mDispatcherService = dispatcherService;
      mCinema4DIntegrationInstaller = cinema4DIntegrationInstaller;
    }

    public override PluginInitResult Initialize() {
      // The returned task is not awaited, so Initialize returns Keep before Availability changes.
      CheckForExistingInstallations();
      return PluginInitResult.Keep;
    }

    public override void Run() {
      // No starter data is attached, so the handler receives null StarterAdditionalData.
      MessageBus.SendMessageAsync(new StartNewCinema4D());
    }

    private async Task CheckForExistingInstallations() {
      try {
        // The only step is setting Availability to Enabled through the dispatcher at normal
        // priority.
        mDispatcherService.SendWorkAsync(() => { Availability = PluginAvailability.Enabled; }, DispatcherPriority.Normal);
      } catch (Exception e) {
        Log.Error(e, "Error while checking for existing installations");
      }
    }
  }

  #region DEV Only
  internal class DEV_Cinema4DDedicatedInstanceToolPlugin : IntegrationPluginBase {
    /// <summary>
    /// The value is worked out again on each read from the internal features flag, and the empty
    /// setter drops any assignment.
    /// </summary>
    public override PluginAvailability Availability {
      get { return InternalFeaturesState.AreInternalFeaturesEnabled ? PluginAvailability.Enabled : PluginAvailability.NotAvailable; }
      protected set { }
    }

    public DEV_Cinema4DDedicatedInstanceToolPlugin() : base(string.Format("(INT) {0} for DEVS", "Dedicated Cinema4D"), PluginAvailability.Enabled, double.MaxValue) {
    }

    public override PluginInitResult Initialize() {
      return PluginInitResult.Keep;
    }

    public override void Run() {
      // ShowSettingsDialog travels to the starter through Cinema4DMessageSender's handler.
      MessageBus.SendMessageAsync(new StartNewCinema4D() {
        StarterAdditionalData = new DedicatedCinema4DInstanceStarterAdditionalData() {
          ShowSettingsDialog = true
        }
      });
    }
  }
  #endregion
}
