/*
 * Lets a user attach image files as custom previews to the selected items. GetStatus enables the
 * command when at least one selected item supports previews. OnExecute checks the permission,
 * opens a multi-select image file browser and hands the chosen paths and the whole selection to
 * the image previews service.
 */
namespace Connecter.Model.Items
{
    using Connecter.Model.BusinessObjects;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Connecter.Services;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class AddPreviews : ItemsContextMenuCommandBase
    {
        private readonly IItemTypeSystem mItemTypeSystem;

        private readonly IMessageDialog mMessageDialog;

        private readonly IItemPreviewsManager mPreviewsManager;

        private readonly IFileBrowserDialog mFileBrowserDialog;

        private readonly IPermissionsManager mPermissionsManager;

        private readonly IImagePreviewsApplicationService mImagePreviewsApplicationService;

        public override string ID => "AddPreviews";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.AddCustomPreviews;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ManagePreviews;

        [ImportingConstructor]
        public AddPreviews(
            IItemTypeSystem itemTypeSystem,
            IMessageDialog messageDialog,
            IItemPreviewsManager previewsManager,
            IPermissionsManager permissionsManager,
            IFileBrowserDialog fileBrowserDialog,
            IImagePreviewsApplicationService imagePreviewsApplicationService)
            : base(CommandShortcuts.AddCustomPreviews)
        {
            this.mItemTypeSystem = itemTypeSystem;
            this.mMessageDialog = messageDialog;
            this.mPreviewsManager = previewsManager;
            this.mFileBrowserDialog = fileBrowserDialog;
            this.mPermissionsManager = permissionsManager;
            this.mImagePreviewsApplicationService = imagePreviewsApplicationService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Uses Any, not All, so one supporting item enables the command. An empty selection
            // yields NotAvailable.
            var availability = !ctx.SelectedItems.Any(
                (ItemSupplyResult s) => this.IsAvailableFor(s.Result)) ?
                CommandAvailability.NotAvailable :
                CommandAvailability.Enabled;

            return new CommandStatus("Add Custom Previews", availability);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // Permission is checked only at execution, not in GetStatus. A user without the right
            // still sees the entry enabled and gets an error dialog.
            if (!this.mPermissionsManager.HasPermissionsFor(ItemPermissions.AddCustomPreviews))
            {
                this.mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                return;
            }

            this.AddPreviewsToMultipleItems(ctx.SelectedItems, ctx.ExecutionContext);
        }

        private void AddPreviewsToMultipleItems(
            IEnumerable<ItemSupplyResult> selectedItems,
            ItemsContextMenuCommandExecutionContext executionContext)
        {
            // The asset detail view gets wording about one asset's previews. Every other execution
            // context uses the generic prompt.
            string prompt = executionContext == ItemsContextMenuCommandExecutionContext.AssetDetail ?
                "Select image files to add as asset’s previews" :
                "Select images to add";
            var fileBrowserOptions = new FileBrowserDialogOptions(prompt)
                                         {
                                             CanSelectMultipleFiles = true,
                                             Filter = new DialogFilesFilter("Image files", this.mPreviewsManager.SupportedImageFormats)
                                         };

            // Needs a non-empty selection, because First throws on an empty sequence. Only the
            // first item sets the starting folder; if its file is missing on disk, the dialog
            // keeps its default directory.
            IBaseItem firstItem = selectedItems.First().Result;
            if (!firstItem.IsFileMissingInFS)
            {
                fileBrowserOptions.InitialDirectory = firstItem.DirectoryPath;
            }

            FileBrowserDialogResult result = this.mFileBrowserDialog.ShowDialog(fileBrowserOptions);

            // Any choice other than Ok leaves the items untouched. On Ok, every selected item,
            // including ones whose type rejects previews, is passed with all chosen files at
            // CustomPreviewInsertPosition.Last.
            if (result.UserChoice == DialogUserChoice.Ok)
            {
                this.mImagePreviewsApplicationService.AddImagePreviewsAsync(
                    AddImagePreviewsToItemsParams.FromSupplyResults(
                        selectedItems,
                        result.FilePaths,
                        CustomPreviewInsertPosition.Last));
            }
        }

        /// <summary>
        /// Resolves the item's type through the type system, then asks that type about this
        /// particular item.
        /// </summary>
        private bool IsAvailableFor(IBaseItem item) => this.mItemTypeSystem.GetItemType(item).SupportsPreviews(item);
    }
}
