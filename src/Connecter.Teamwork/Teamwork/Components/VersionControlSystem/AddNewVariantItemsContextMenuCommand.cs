/*
 * Context-menu command that opens the add-new-version dialog in variant mode for one item, using
 * the item's last version as the base and the item itself as the content source. The entry is
 * offered only when internal features are enabled, the user may add versions, exactly one item is
 * targeted, its file is present on disk and it already has versions.
 */
using System.ComponentModel.Composition;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI.Items;

namespace Connecter.Teamwork.Components.VersionControlSystem
{
    internal class AddNewVariantItemsContextMenuCommand
        : VCSItemsContextMenuCommandBase
    {
        private readonly IMessageDialog mMessageDialog;
        private readonly IVersionControlSystem mVersionControlSystem;
        private readonly ILoadingDialogPresenterService mLoadingDialogPresenterService;
        private readonly IAddNewVersionDialogPresenterService mAddNewVersionDialogPresenterService;

        public AddNewVariantItemsContextMenuCommand(
            IMessageDialog messageDialog,
            IVersionControlSystem versionControlSystem,
            ILoadingDialogPresenterService loadingDialogPresenterService,
            IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService)
        {
            mMessageDialog = messageDialog;
            mVersionControlSystem = versionControlSystem;
            mLoadingDialogPresenterService = loadingDialogPresenterService;
            mAddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;
        }

        /// <summary>
        /// The label is returned only when every check in IsAvailable passes; otherwise the entry
        /// is hidden rather than shown disabled.
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            if (IsAvailable(ctx))
            {
                return CommandStatus.Enabled("(DEV) Add New Variant");
            }

            return CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mAddNewVersionDialogPresenterService.ShowForAddNewVariantAsync(ctx.Target.Item, ctx.Target.Item.GetLastVersion(), AddNewVersionContentSource.Item, AddNewVersionDialogNavigationOptions.None);
        }

        private bool IsAvailable(ItemsContextMenuCommandContext ctx)
        {
            if (!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return false;
            }
            
            // The && chain short-circuits, so the permission query runs first, and ctx.Target.Item
            // is only read once a single item is known to be targeted.
            return mVersionControlSystem.HasPermissionsToAddVersions() && ctx.TargetsSingleItem && !ctx.Target.Item.IsFileMissingInFS && ctx.Target.Item.HasVersions();
        }
    }
}
