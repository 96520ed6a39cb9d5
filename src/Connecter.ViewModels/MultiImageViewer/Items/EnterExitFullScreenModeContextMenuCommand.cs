/*
 * Context menu entry that toggles fullscreen on the viewer. GetStatus is always enabled, and only
 * its label changes: "Exit Fullscreen" while in fullscreen, otherwise "Fullscreen". The command
 * reports the PreviewAsset command type.
 */
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.ViewModels.MultiImageViewer.Items
{
    internal class EnterExitFullScreenModeContextMenuCommand : ItemsContextMenuCommandBase
    {
        private readonly ISupportFullscreen mMultiImageViewerViewModel;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.PreviewAsset;

        public EnterExitFullScreenModeContextMenuCommand(ISupportFullscreen multiImageViewerViewModel)
        {
            mMultiImageViewerViewModel = multiImageViewerViewModel;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            return mMultiImageViewerViewModel.IsInFullscreen ? CommandStatus.Enabled("Exit Fullscreen") : CommandStatus.Enabled("Fullscreen");
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mMultiImageViewerViewModel.ToggleFullscreen();
        }
    }
}
