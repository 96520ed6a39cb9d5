/*
 * Exposes the Generate Custom Previews context-menu command through MEF as an
 * IItemsContextMenuCommand. It enables itself only when the presenter service supports the
 * extension of every selected item's result, and when run it hands the selection to that service's
 * ShowAsync.
 */
namespace Connecter.Components.GeneratePreviewsWithStudios.ContextMenuCommands
{
    using Connecter.Model;
    using Connecter.Model.BusinessObjects;
    using Connecter.Model.Items;
    using System.ComponentModel.Composition;
    using System.Linq;

    /// <summary>
    /// With the Shared creation policy, the MEF container creates one instance of this command and
    /// gives it to all importers.
    /// </summary>
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RenderPreviewWithStudios : ItemsContextMenuCommandBase
    {
        private readonly IItemPreviewWithStudiosGenerationPresenterService mItemPreviewWithStudiosGenerationPresenterService;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ManagePreviews;
        public override double OrderingPriority => 92;

        [ImportingConstructor]
        public RenderPreviewWithStudios(IItemPreviewWithStudiosGenerationPresenterService itemPreviewWithStudiosGenerationPresenterService)
        {
            mItemPreviewWithStudiosGenerationPresenterService = itemPreviewWithStudiosGenerationPresenterService;
        }

        /// <summary>
        /// Because this uses All, an empty selection yields Enabled; a single selected result with
        /// an unsupported extension is enough to make the command not available.
        /// </summary>
        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            return
                ctx.SelectedItems.All(r => mItemPreviewWithStudiosGenerationPresenterService.SupportsFormat(r.Result.Extension)) ?
                    CommandStatus.Enabled("Generate Custom Previews") :
                    CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            mItemPreviewWithStudiosGenerationPresenterService.ShowAsync(ctx.GetSelectedItems());
        }
    }
}
