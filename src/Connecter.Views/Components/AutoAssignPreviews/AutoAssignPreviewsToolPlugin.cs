using Connecter.Extensibility;
using System.ComponentModel.Composition;

namespace Connecter.Components.AutoAssignPreviews {
    /// <summary>
    /// A new plugin instance is made per import, but all instances use the one shared presenter
    /// service.
    /// </summary>
    [Export(typeof(IToolPlugin))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class AutoAssignPreviewsToolPlugin : ToolPluginBase {

        private readonly IAutoAssignPreviewsPresenterService mAutoAssignPreviewsService;

        [ImportingConstructor]
        public AutoAssignPreviewsToolPlugin(IAutoAssignPreviewsPresenterService autoAssignPreviewsService)
            : base("Auto-assign Previews (Legacy)", PluginAvailability.Enabled, ToolPluginGroups.Group2, 20) {
            mAutoAssignPreviewsService = autoAssignPreviewsService;
        }

        public override void Run() {
            // This tool always opens the Main view, which is the main window rather than a
            // details window.
            mAutoAssignPreviewsService.Show(AutoAssignPreviewsDetailsWindowMode.Main);
        }
    }
}
