/*
 * Plays the targeted item's audio through the video player presenter service and is bound to the
 * video player shortcut. The entry is offered only when at most one item is selected and the
 * service can play that item's audio. It is shown but disabled when the item's file is missing.
 * Execution records a feature-usage event before starting playback.
 */
using System.ComponentModel.Composition;
using Connecter.Components.VideoPlayer;
using Connecter.Model.BusinessObjects;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class PlayAudio : ItemsContextMenuCommandBase
    {
        readonly IVideoPlayerPresenterService mVideoPlayerPresenterService;

        public override string ID { get { return "PlayAudio"; } }
        public override double OrderingPriority => 47;
        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.PreviewAsset; } }

        [ImportingConstructor]
        public PlayAudio(IVideoPlayerPresenterService videoPlayerPresenterService) : base(CommandShortcuts.OpenVideoPlayer)
        {
            mVideoPlayerPresenterService = videoPlayerPresenterService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // More than one selected item hides the entry; otherwise the target item decides. The
            // CanPlayAudio check takes precedence over the missing-file check, so a missing file
            // that cannot be played is NotAvailable rather than Disabled.
            if (ctx.SelectedItems.Count > 1)
                return CommandStatus.NotAvailable;

            var item = ctx.Target.Item;

            var status = CommandAvailability.Enabled;
            if (!mVideoPlayerPresenterService.CanPlayAudio(item))
                status = CommandAvailability.NotAvailable;
            else if (item.IsFileMissingInFS)
                status = CommandAvailability.Disabled;

            return new CommandStatus("Play Audio", status);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            Analytics.TrackFeature(Analytics.Features.Files_ShowModelsVisualizer);
            mVideoPlayerPresenterService.PlayAudio(ctx.Target.Item);
        }
    }
}
