/*
 * Defines a context-menu command of the manage-previews type that passes the selected item's file
 * path to the preview studios application service so that a new studio is added.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;

namespace Connecter.Components.GeneratePreviewsWithStudios.ContextMenuCommands
{
    internal class AddNewStudioToLocalFolder : ItemsContextMenuCommandBase
    {
        // -- Fields --

        private readonly IPreviewStudiosApplicationService mPreviewStudiosApplicationService;

        // -- Properties --

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.ManagePreviews; }
        }

        // -- Constructor --

        public AddNewStudioToLocalFolder(
            IPreviewStudiosApplicationService previewStudiosApplicationService
            )
        {
            mPreviewStudiosApplicationService = previewStudiosApplicationService;
        }

        // -- Public methods --

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The command is offered only when the context targets exactly one item, because
            // OnExecute reads a single target; for any other selection it is not available.
            if (ctx.TargetsSingleItem)
            {
                return CommandStatus.Enabled("Add New Studio");
            }
            else
            {
                return CommandStatus.NotAvailable;
            }
        }

        // -- Protected methods --

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            IBaseItem item = ctx.Target.Item;
            // The returned task is not awaited, so OnExecute returns as soon as the add operation
            // has started.
            mPreviewStudiosApplicationService.AddNewStudioAsync(item.FilePath);
        }
    }
}
