/*
 * Revit launcher plugin that starts Disabled and turns Enabled once a Revit add-in installation is
 * found at startup or a RevitPluginInstalled message arrives. All Availability changes go through
 * the dispatcher service. Run asks for a new Revit instance through the message bus without
 * waiting for it.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows.Threading;
using sybelio.Diagnostics;
using Connecter.Extensibility;
using Connecter.Extensibility.Integration;
using Connecter.Model;
using Connecter.Services;

namespace Connecter.Components.Integration.Revit
{
    /// <summary>
    /// NonShared means each import gets its own instance, and each instance registers its own
    /// handler on the MessageBus.
    /// </summary>
    [Export(typeof(IIntegrationPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class RevitIntegrationToolPlugin : IntegrationPluginBase
    {
        private readonly IDispatcherService mDispatcherService;
        private readonly IRevitAddInInstallationsProvider mRevitAddInInstallationsLocator;

        [ImportingConstructor]
        public RevitIntegrationToolPlugin(IDispatcherService dispatcherService, IRevitAddInInstallationsProvider revitAddInInstallationsLocator)
            : base("Dedicated Revit", PluginAvailability.Disabled, IntegrationPluginGroups.Revit, 125d)
        {
            mDispatcherService = dispatcherService;
            mRevitAddInInstallationsLocator = revitAddInInstallationsLocator;

            // Registered in the constructor, so an install message arriving before the startup
            // check finishes still enables the plugin.
            MessageBus.RegisterEventHandler<RevitPluginInstalled>(OnRevitPluginInstalledDomainEventHandler);
        }

        public override PluginInitResult Initialize()
        {
            // We don't want to wait for this work to complete before returning from Initialize().
            _ = CheckForExistingInstallations();

            // Keep is returned whether or not installations exist, so the plugin stays listed but
            // disabled until enabled.
            return PluginInitResult.Keep;
        }

        public override void Run()
        {
            // Fire-and-forget, so this call does not observe any failure of the send.
            _ = MessageBus.SendMessageAsync(new StartNewRevit());
        }

        private async Task CheckForExistingInstallations()
        {
            try
            {
                // After ConfigureAwait(false) the code may continue off the dispatcher thread,
                // which is why Availability is set through mDispatcherService.
                var hasInstallations = await mRevitAddInInstallationsLocator.HasInstallationsAsync().ConfigureAwait(false);
                if (hasInstallations)
                {
                    // Only ever enables, so no installations or an error leaves the plugin
                    // Disabled.
                    mDispatcherService.SendWorkAsync(() => Availability = PluginAvailability.Enabled);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while checking for existing installations");
            }
        }

        private void OnRevitPluginInstalledDomainEventHandler(RevitPluginInstalled evnt)
        {
            // Repeated install events just set Enabled again.
            mDispatcherService.SendWorkAsync(() => Availability = PluginAvailability.Enabled);
        }
    }
}
