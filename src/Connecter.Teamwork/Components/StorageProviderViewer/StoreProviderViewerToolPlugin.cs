/*
 * Exposes a development tool, created through an importing constructor, that opens the storage
 * provider viewer. Its availability follows the internal features flag on every read. Initialize
 * keeps the plugin only while the active workspace is a hosted teamwork workspace, and Run asks
 * the presenter service to show the viewer.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Teamwork;

namespace Connecter.Components.StorageProviderViewer
{
    internal class StoreProviderViewerToolPlugin : ToolPluginBase
    {
        readonly ITeamworkModuleState mTeamworkModuleState;
        readonly IStoreProviderViewerPresenterService mStoreProviderViewerPresenterService;

        public override PluginAvailability Availability
        {
            // Read fresh on each access, so the availability passed to the base constructor is
            // ignored.
            get { return InternalFeaturesState.AreInternalFeaturesEnabled ? PluginAvailability.Enabled : PluginAvailability.Disabled; }
            // Assignments are discarded, so nothing can override the value computed from the
            // internal features flag.
            protected set {}
        }

        [ImportingConstructor]
        public StoreProviderViewerToolPlugin(
            ITeamworkModuleState teamworkModuleState,
            IStoreProviderViewerPresenterService storeProviderViewerPresenterService)
            : base("(DEV) Storage Provider Viewer", PluginAvailability.Enabled, double.MaxValue)
        {
            mTeamworkModuleState = teamworkModuleState;
            mStoreProviderViewerPresenterService = storeProviderViewerPresenterService;
        }

        public override PluginInitResult Initialize()
        {
            // The null check comes first, so having no active workspace discards the plugin
            // instead of throwing.
            return (mTeamworkModuleState.ActiveWorkspace != null && mTeamworkModuleState.ActiveWorkspace.WorkspaceType == WorkspaceType.HostedTeamwork) ?
                PluginInitResult.Keep :
                PluginInitResult.Discard;
        }

        public override void Run()
        {
            mStoreProviderViewerPresenterService.Show();
        }
    }
}
