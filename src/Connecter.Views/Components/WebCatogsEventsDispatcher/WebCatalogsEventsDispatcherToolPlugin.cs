using System.ComponentModel.Composition;

using Connecter.Components.WebCatalogsEventsDispatcher;
using Connecter.Extensibility;

using Connecter.Services;
using Connecter.Teamwork;

namespace Connecter.Components.WebCatogsEventsDispatcher
{
    /// <summary>
    /// NonShared means each composition gets its own instance, and therefore its own message bus
    /// registration.
    /// </summary>
    [Export(typeof(IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    internal class WebCatalogsEventsDispatcherToolPlugin : ToolPluginBase
    {
        private const string ToolName = "Web Catalog";

        private readonly IDispatcherService mDispatcherService;
        private readonly ITeamworkModuleState mTeamworkModuleState;
        private readonly IWebCatalogsProgressDialogPresenterService mWebCatalogsProgressDialogPresenterService;

        [ImportingConstructor]
        public WebCatalogsEventsDispatcherToolPlugin(IDispatcherService dispatcherService, ITeamworkModuleState teamworkModuleState, IWebCatalogsProgressDialogPresenterService webCatalogsProgressDialogPresenterService)
            : base(ToolName, PluginAvailability.Enabled, ToolPluginGroups.Group3, 20)
        {
            mDispatcherService = dispatcherService;
            mTeamworkModuleState = teamworkModuleState;
            mWebCatalogsProgressDialogPresenterService = webCatalogsProgressDialogPresenterService;

            // The message bus holds handlers weakly; the plugins registry of the tools menu holds
            // this plugin, so the handler keeps firing while the tool is listed.
            MessageBus.RegisterEventHandler<WebCatalogsAvailabilityChecked>(OnWebCatalogAvailabitliChecked, EventRegistrationOptions.None);
        }

        public override PluginInitResult Initialize()
        {
            // Only hosted teamwork workspaces support the tool. Any other workspace, or none,
            // discards it.
            var isHosted = mTeamworkModuleState.ActiveWorkspace is IHostedTeamworkWorkspace;
            return isHosted ? PluginInitResult.Keep : PluginInitResult.Discard;
        }

        public override void Run()
        {
            mWebCatalogsProgressDialogPresenterService.Show();
        }

        private void OnWebCatalogAvailabitliChecked(WebCatalogsAvailabilityChecked evnt)
        {
            // Availability is changed on the dispatcher rather than on the raising thread. The
            // tool is listed while the workspace has an active web catalog.
            mDispatcherService.BeginInvoke(() =>
            {
                Availability = evnt.IsActive ? PluginAvailability.Enabled : PluginAvailability.NotAvailable;
            });
        }
    }
}
