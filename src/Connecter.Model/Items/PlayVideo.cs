/*
 * Context-menu command that plays a single selected video through the injected video-player
 * presenter service. GetStatus follows the same pattern as the interactive preview. More than one
 * selected item rules it out, the service decides whether the target is playable, and a playable
 * item with a missing file is reported as Disabled. OnExecute records an analytics feature event
 * before asking the service to play ctx.Target.Item.
 */
using System.ComponentModel.Composition;
using Connecter.Components.VideoPlayer;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class PlayVideo : ItemsContextMenuCommandBase
    {
        private readonly IVideoPlayerPresenterService mVideoPlayerPresenterService;
        public override string ID => "PlayVideo";
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.PlayVideo;
        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.PreviewAsset;

        [ImportingConstructor]
        public PlayVideo(IVideoPlayerPresenterService videoPlayerPresenterService) : base(CommandShortcuts.OpenVideoPlayer)
        {
            this.mVideoPlayerPresenterService = videoPlayerPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (ctx.SelectedItems.Count > 1)
            {
                return CommandStatus.NotAvailable;
            }

            var itemToOpen = ctx.Target.Item;
            CommandAvailability availability = CommandAvailability.Enabled;
            // CanPlayVideo is checked before the file-existence test, so a non-video item is
            // NotAvailable whether or not its file exists.
            if (!this.mVideoPlayerPresenterService.CanPlayVideo(itemToOpen))
            {
                availability = CommandAvailability.NotAvailable;
            }
            else if (itemToOpen.IsFileMissingInFS)
            {
                availability = CommandAvailability.Disabled;
            }
            return new CommandStatus("Play Video", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            Analytics.TrackFeature(Analytics.Features.Files_ShowModelsVisualizer);
            // Plays ctx.Target.Item, the same item GetStatus evaluated, rather than anything taken
            // from SelectedItems.
            this.mVideoPlayerPresenterService.PlayVideo(ctx.Target.Item);
        }
    }
}
