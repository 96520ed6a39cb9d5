/*
 * Opens the tag management component for the selected items from the context menu, and registers a
 * keyboard shortcut configuration for the command through the base constructor. GetStatus chooses
 * the tooltip from whether any selected item already has tags, and Execute only hands the
 * selection to the presenter service.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.ItemTagsManagement;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuVisualCommand))]
    class OpenItemTagsManagementComponent : ItemsContextMenuVisualCommandBase
    {
        private const string AddTagsTooltip = "Add Tags";
        private const string EditTagsTooltip = "Edit Tags";

        private readonly IItemTagsManagementComponentPresenterService mPresenterService;

        public override string ID => "OpenItemTagsManagement";

        public override string IconResourceName
        {
            get { return "DefaultTagIconGeometry"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.OpenItemTagsManagementComponent; }
        }

        [ImportingConstructor]
        public OpenItemTagsManagementComponent(IItemTagsManagementComponentPresenterService presenterService)
            : base(new ItemsContextMenuCommandShortcutConfiguration[] { CommandShortcutConfigurations.OpenItemTagsManagement })
        {
            mPresenterService = presenterService;
        }

        public override ItemsContextMenuVisualCommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Inactive with the add tooltip when no selected item has tags; a single tagged item
            // makes it Active with the edit tooltip.
            if (!ctx.SelectedItems.Any(r => r.Result.HasTags))
                return ItemsContextMenuVisualCommandStatus.Inactive(AddTagsTooltip);
            return ItemsContextMenuVisualCommandStatus.Active(EditTagsTooltip);
        }

        public override void Execute(ItemsContextMenuCommandContext ctx)
        {
            // Passes ctx.GetSelectedItems() rather than the Result values that GetStatus inspects;
            // the presenter decides what to show.
            mPresenterService.Show(ctx.GetSelectedItems());
        }
    }
}
