/*
 * Adds a context menu command that switches the current state into a references view for one item.
 * The entry is offered only when the context targets a single item and the assets manager supports
 * that item's file extension. Both services come in through MEF constructor injection, and the
 * shared creation policy means one instance serves every menu request.
 */
namespace Connecter.Model.Items.ContextMenuCommands
{
    using System.ComponentModel.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    internal class EnterExternalReferencesViewMode : ItemsContextMenuCommandBase
    {
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly ICurrentStateService mCurrentStateService;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.ManageExternalFiles | ItemsContextMenuCommandType.ManageExternalFiles;
        public override double OrderingPriority => ItemsContextMenuCommandsOrdering.ReferencesView;

        [ImportingConstructor]
        public EnterExternalReferencesViewMode(IMaxAssetsManager maxAssetsManager, ICurrentStateService stateService)
        {
            this.mMaxAssetsManager = maxAssetsManager;
            this.mCurrentStateService = stateService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            return this.IsAvailable(ctx) ? CommandStatus.Enabled("External References View") : CommandStatus.NotAvailable;
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            this.mCurrentStateService.EnterReferencesViewItemsMode(ctx.Target.Item);
        }

        /// <summary>
        /// The extension lookup runs only when the target is a single item, because &amp;&amp;
        /// stops at the first false condition; GetStatus uses this result to choose between an
        /// enabled entry and NotAvailable.
        /// </summary>
        bool IsAvailable(ItemsContextMenuCommandContext ctx)
        {
            return ctx.TargetsSingleItem && this.mMaxAssetsManager.SupportsExtension(ctx.Target.Item.Extension);
        }
    }
}
