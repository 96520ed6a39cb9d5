/*
 * Context-menu command, exported through MEF as one shared IItemsContextMenuCommand, that opens
 * the external-files manager for the selected items. GetStatus enables it only when every selected
 * item passes IsEnabledFor, which asks the injected presenter service whether the item's file
 * extension is supported. OnExecute hands the whole selection to that same service in one
 * ShowAsync call.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.ManageExternalFiles;

// ReSharper disable InconsistentNaming
namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class ManageExternalFiles : ItemsContextMenuCommandBase
    {
        private readonly IManageExternalFilesPresenterService mManageExternalFilesPresetnerService;
        public override string ID => "ManageExternalFiles";
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.ManageExternalFiles;
        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ManageExternalFiles;

        [ImportingConstructor]
        public ManageExternalFiles(IManageExternalFilesPresenterService manageExternalFilesPresetnerService) : base(CommandShortcuts.OpenManageExternalFiles)
        {
            this.mManageExternalFilesPresetnerService = manageExternalFilesPresetnerService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // All returns true for an empty sequence, so with nothing selected the command is
            // reported enabled. A single missing or unsupported item makes it NotAvailable for the
            // whole selection.
            if (ctx.SelectedItems.All(i => this.IsEnabledFor(i)))
            {
                return CommandStatus.Enabled("Manage External Files");
            }

            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            var items = ctx.SelectedItems.Select(r => r.Result).ToArray();
            var @params = ManageExternalFilesParams.ForItems(items);
            this.mManageExternalFilesPresetnerService.ShowAsync(@params);
        }

        private bool IsEnabledFor(ItemSupplyResult itemResult)
        {
            var item = itemResult.Result;
            // The missing-file check comes first, so SupportsExtension is never called for an item
            // whose file is absent from disk.
            return !item.IsFileMissingInFS && mManageExternalFilesPresetnerService.SupportsExtension(item.FilePath.FileExtension);
        }
    }
}
