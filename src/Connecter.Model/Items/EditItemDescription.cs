/*
 * Offers the context-menu action that adds or edits the free-text description of the selected
 * files and writes one text to all of them. GetStatus picks the tooltip from whether any selected
 * item already has text. Execute checks permission, works out a starting text shared by the
 * selection, shows the text dialog through AskUserForDescription and, if the text changed, asks
 * IItemsManager to store it on each item. A selection with differing descriptions opens the dialog
 * empty and may need confirmation before existing text is overwritten.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Services;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuVisualCommand))]
    class EditItemDescription : ItemsContextMenuVisualCommandBase
    {
        private const string AddDescriptionTooltip = "Add Description";
        private const string EditDescriptionTooltip = "Edit Description";

        private readonly IItemsManager mItemsManager;
        private readonly IMessageDialog mMessageDialog;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly ITextInputDialog mTextInputDialog;

        public override string IconResourceName
        {
            get { return "ItemDescriptionIconGeometry"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.EditItemDescription; }
        }

        [ImportingConstructor]
        public EditItemDescription(IItemsManager itemsManager, ISettingsManager settingsManager,
            IMessageDialog messageDialog, IPermissionsManager permissionsManager, ITextInputDialog textInputDialog)
        {
            mItemsManager = itemsManager;
            mMessageDialog = messageDialog;
            mTextInputDialog = textInputDialog;
            mPermissionsManager = permissionsManager;
        }

        public override ItemsContextMenuVisualCommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Inactive with the add tooltip when every selected item has a null or empty
            // description; one item with text makes it Active with the edit tooltip.
            if (!ctx.SelectedItems.Any(r => !String.IsNullOrEmpty(r.Result.Description)))
                return ItemsContextMenuVisualCommandStatus.Inactive(AddDescriptionTooltip);
            return ItemsContextMenuVisualCommandStatus.Active(EditDescriptionTooltip);
        }

        public override void Execute(ItemsContextMenuCommandContext ctx)
        {
            if (!mPermissionsManager.HasPermissionsFor(ItemPermissions.UpdateDescription))
            {
                mMessageDialog.ShowErrorAsync("You don't have permissions to perform this action");
                return;
            }

            // Seeded from the first selected item, so an empty selection throws here; a single
            // selection keeps this value and skips the comparison loop.
            var description = ctx.SelectedItems.First().Result.Description;
            bool anyItemHasDescription = false;

            int numberOfItems = ctx.SelectedItems.Count();

            if (ctx.SelectedItems.Count() > 1)
            {
                // Find current description, if any (if any of the items has a different one, use
                // description = null to set the value to nil on all of them).
                foreach (var i in ctx.SelectedItems.Select(r => r.Result))
                {
                    anyItemHasDescription |= !StringUtil.IsNullOrEmpty(i.Description);

                    // Each item is compared with the first item's text, and the loop stops at the
                    // first difference, so anyItemHasDescription only covers the items checked up
                    // to that point. For example "a", "a", "b" ends with description null.
                    if (String.Equals(i.Description, description)) continue;
                    description = null;
                    break;
                }
            }

            var dialogResult = AskUserForDescription(description);
            var newDescription = dialogResult.Text;

            // Cancelling, or confirming the unchanged starting text, writes nothing to any item.
            if (dialogResult.UserChoice == DialogUserChoice.Cancel || String.Equals(newDescription, description))
                return;

            MessageDialogResult questionResult;

            if (numberOfItems > 1)
            {
                // The warning only appears when the dialog started empty but some selected file
                // had text. Only Yes goes on to apply the new text; No (or closing the dialog)
                // stops the write.
                if (anyItemHasDescription && StringUtil.IsNullOrEmpty(description))
                {
                    questionResult = mMessageDialog.ShowQuestion("This will override existing descriptions within the currently\nselected files", "Yes", "No", false, "Cancel");

                    if (questionResult != MessageDialogResult.Yes)
                        return;
                }
            }

            foreach (var i in ctx.SelectedItems.Select(r => r.Result))
            {
                // Every selected item gets the same text, including items whose text differed
                // before; the returned work is not awaited, so Execute returns once all writes
                // have been started.
                mItemsManager.SetItemDescriptionAsync(i, newDescription);
            }
        }

        private TextInputDialogResult AskUserForDescription(string initialItemDescription)
        {
            var options = TextInputDialogOptions.WithInlineFormatting();

            // A non-empty starting text opens with the edit caption and is fully selected, from 0
            // to its length, so typing replaces it; otherwise the dialog opens blank with the add
            // caption.
            if (!StringUtil.IsNullOrEmpty(initialItemDescription))
            {
                options.Caption = "Edit file description";
                options.InitialText = initialItemDescription;
                options.TextSelection = new TextSelectionRange(0, initialItemDescription.Length);
            }
            else
            {
                options.Caption = "Add file description";
            }

            return mTextInputDialog.ShowDialog(options);
        }
    }
}
