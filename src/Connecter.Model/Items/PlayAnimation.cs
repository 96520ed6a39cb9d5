/*
 * Context-menu command that plays a model animation for a single targeted item through the models
 * visualizer presenter service and records the feature use in analytics.
 */
using System.ComponentModel.Composition;
using Connecter.Extensibility;
using Connecter.Components.ModelsVisualizer;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PlayAnimation : MainContextMenuCommandBase
    {
        private const string Title = "Play Animation";

        private readonly IModelsVisualizerPresenterService mModelsVisualizerPresenterService;

        public override string ID
        {
            get { return "PlayAnimation"; }
        }

        public override double OrderingPriority
        {
            get { return 45; }
        }

        [ImportingConstructor]
        public PlayAnimation(IModelsVisualizerPresenterService modelVisualizerPresenterService)
        {
            mModelsVisualizerPresenterService = modelVisualizerPresenterService;
        }

        /// <summary>
        /// A non-item target gives NotAvailable. An item the visualizer cannot animate gives
        /// NotAvailable, an animatable item whose file is missing gives Disabled, and anything else
        /// gives Enabled.
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if(!ctx.TargetsItem)
                return new CommandStatus(Title, CommandAvailability.NotAvailable);

            var item = ctx.Target.Item;

            var availability = CommandAvailability.Enabled;

            // The visualizer check comes first, so an item that cannot be animated reports
            // NotAvailable even when its file is also missing.
            if (!mModelsVisualizerPresenterService.CanPlayAnimation(item))
                availability = CommandAvailability.NotAvailable;
            else if (item.IsFileMissingInFS)
                availability = CommandAvailability.Disabled;

            return new CommandStatus(Title, availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Usage is tracked before the target check, so it is recorded even when the target is
            // not an item and nothing plays.
            Analytics.TrackFeature(Analytics.Features.Files_ShowModelsVisualizer);

            if (ctx.TargetsItem)
                mModelsVisualizerPresenterService.PlayAnimation(ctx.Target.Item);
        }
    }
}
