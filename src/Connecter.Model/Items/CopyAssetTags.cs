/*
 * Exported, shared command that gathers the de-duplicated tags of all selected items and stores or
 * updates them in the data buffer under ConnecterAssetTagsData.Key.
 */
using Connecter.Model;
using System.ComponentModel.Composition;
using System.Linq;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class CopyAssetTags : ItemsContextMenuCommandBase
    {
        public override string ID => "CopyAssetTags";

        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.CopyAssetTags;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.Tags;

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // The title stays Copy Tags in both cases; the command is unavailable only when no
            // selected item has tags, which includes an empty selection.
            return ctx.SelectedItems.Any(i => i.Result.HasTags) ? new CommandStatus("Copy Tags", CommandAvailability.Enabled) : new CommandStatus("Copy Tags", CommandAvailability.NotAvailable);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            DataBuffer.StoreOrUpdate(ConnecterAssetTagsData.Key, ConnecterAssetTagsData.FromAssets(ctx.SelectedItems.Select(r => r.Result)));
        }
    }
}
