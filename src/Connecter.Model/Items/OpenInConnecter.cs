/*
 * Context-menu command that offers an interactive preview of a single item through the injected
 * models-visualizer presenter service. GetStatus restricts it to at most one selected item and
 * lets the service decide whether the target can be visualized. OnExecute records an analytics
 * feature event and then opens the visualizer for ctx.Target.Item.
 */
using System.ComponentModel.Composition;
using Connecter.Components.ModelsVisualizer;

// ReSharper disable InconsistentNaming
namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class OpenInConnecter : ItemsContextMenuCommandBase
    {
        private readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;
        public override string ID => "OpenInConnecter";
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.InteractivePreview;
        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.PreviewAsset;

        [ImportingConstructor]
        public OpenInConnecter(IModelsVisualizerPresenterService modelVisualizerPresenterService)
            : base(CommandShortcuts.InteractivePreview)
        {
            this.mModelsVisualizerPresenterService = modelVisualizerPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // A multi-selection rules the command out. For zero or one selected item the status
            // comes from ctx.Target rather than from SelectedItems.
            if (ctx.SelectedItems.Count > 1)
            {
                return CommandStatus.NotAvailable;
            }

            var itemToOpen = ctx.Target.Item;
            CommandAvailability availability = CommandAvailability.Enabled;
            // The order of the checks matters. An item the visualizer cannot handle is
            // NotAvailable even when its file is missing, while a supported item whose file is
            // missing is Disabled rather than NotAvailable.
            if (!this.mModelsVisualizerPresenterService.CanVisualize(itemToOpen))
            {
                availability = CommandAvailability.NotAvailable;
            }
            else if (itemToOpen.IsFileMissingInFS)
            {
                availability = CommandAvailability.Disabled;
            }
            return new CommandStatus("Interactive Preview", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            Analytics.TrackFeature(Analytics.Features.Files_ShowModelsVisualizer);
            // Only the target item is supplied; both remaining arguments are passed as null.
            mModelsVisualizerPresenterService.Visualize(ctx.Target.Item, null, null);
        }
    }
}
