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
        /// Hidden when the target is not a single item or cannot animate. Disabled when the
        /// animation is playable but its file is missing on disk.
        /// </summary>
        public override ItemsContextMenuCommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if(!ctx.TargetsItem)
                return new ItemsContextMenuCommandStatus(Title, ItemsContextMenuCommandAvailability.Hidden);

            var item = ctx.Target.Item;

            var availability = ItemsContextMenuCommandAvailability.Enabled;

            if (!mModelsVisualizerPresenterService.CanPlayAnimation(item))
                availability = ItemsContextMenuCommandAvailability.Hidden;
            else if (item.IsFileMissingInFS)
                availability = ItemsContextMenuCommandAvailability.Disabled;

            return new ItemsContextMenuCommandStatus(Title, availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The feature is recorded even if the target is not an item and nothing plays.
            Analytics.TrackFeature(Analytics.Features.Files_ShowModelsVisualizer);

            if (ctx.TargetsItem)
                mModelsVisualizerPresenterService.PlayAnimation(ctx.Target.Item);
        }
    }
}
