/*
 * Adds an "Export PBR Textures" item context-menu entry that is available only when exactly one
 * SBSAR item is targeted. Running it passes that item's file path to the injected substance
 * materials service, which performs the export. The command is exported through MEF as a shared
 * part and receives the service through its importing constructor.
 */
using System.ComponentModel.Composition;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.Items;

namespace Connecter.Components.ModelsVisualizer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class ExportMpasFromSbsarItemsContxtMenuCommand:ItemsContextMenuCommandBase
    {
        readonly ISubstanceMaterialsApplicationService mSubstanceMaterialsService;

        public override ItemsContextMenuCommandType CommandType { get { return ItemsContextMenuCommandType.FormatSpecific; } }

        [ImportingConstructor]
        public ExportMpasFromSbsarItemsContxtMenuCommand(ISubstanceMaterialsApplicationService substanceMaterialsService)
        {
            mSubstanceMaterialsService = substanceMaterialsService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Multi-item selections and non-SBSAR files make the entry unavailable instead of
            // disabled.
            if (!ctx.TargetsSingleItem || !ctx.Target.Item.Extension.IsSBSAR())
                return CommandStatus.NotAvailable;

            return CommandStatus.Enabled("Export PBR Textures");
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The returned task is not awaited, so OnExecute returns before the export finishes.
            mSubstanceMaterialsService.ExportMapsAsync(ctx.Target.Item.FilePath);
        }
    }
}
