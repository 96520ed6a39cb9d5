/*
 * Adds an "Add Custom Property" entry to the items context menu that opens a dialog for the
 * selected items. A single shared instance receives a presenter service through its constructor,
 * and GetStatus enables the entry with a fixed title. OnExecute hands that service the selected
 * items' results.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items.ContextMenuCommands
{
    /// <summary>
    /// Because the creation policy is shared, one instance serves every menu, so any per-invocation
    /// data must come from ctx rather than fields.
    /// </summary>
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class AddCustomProperties : ItemsContextMenuCommandBase
    {
        private readonly Connecter.UI.IAddCustomPropertiesToItemsPresenterService mAddCustomPropertiesToItemsPresenterService;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.CustomProperties;

        /// <summary>
        /// Position among other commands is set in the shared ordering table, not here.
        /// </summary>
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.AddCustomProperties;

        [ImportingConstructor]
        public AddCustomProperties(Connecter.UI.IAddCustomPropertiesToItemsPresenterService addCustomPropertiesToItemsPresenterService)
        {
            mAddCustomPropertiesToItemsPresenterService = addCustomPropertiesToItemsPresenterService;
        }

        /// <summary>
        /// Always enabled, whatever or however many items are selected.
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            return CommandStatus.Enabled("Add Custom Property");
        }

        /// <summary>
        /// ToArray copies the selection into a fixed array when the command runs, and that array is
        /// what the presenter receives.
        /// </summary>
        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The returned task is not awaited; the command returns as soon as the dialog is
            // requested.
            mAddCustomPropertiesToItemsPresenterService.ShowAsync(ctx.SelectedItems.Select(r => r.Result).ToArray());
        }
    }
}
