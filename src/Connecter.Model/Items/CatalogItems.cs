/*
 * Internal-only command that catalogues each selected item that is not yet catalogued, one after
 * another.
 */
namespace Connecter.Model.Items
{
    using System;
    using Connecter.Model.BusinessObjects;
    using System.ComponentModel.Composition;
    using System.Linq;
    using sybelio.Diagnostics;

    internal class CatalogItems : ItemsContextMenuCommandBase
    {
        private const string Title = "(INT) Catalog Assets";

        private readonly IItemsManager mItemsManager;

        public override string ID => "CatalogItem";

        public override double OrderingPriority => double.MaxValue;

        public override ItemsContextMenuCommandType CommandType => ItemsContextMenuCommandType.Other;

        [ImportingConstructor]
        public CatalogItems(IItemsManager itemsManager)
        {
            this.mItemsManager = itemsManager;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Hidden unless internal features are switched on.
            if(!InternalFeaturesState.AreInternalFeaturesEnabled)
            {
                return CommandStatus.NotAvailable;
            }

            // Offered while at least one selected item is uncatalogued; a fully catalogued or
            // empty selection hides it.
            if(ctx.SelectedItems.Any(s => !s.Result.IsCatalogued))
            {                
                return CommandStatus.Enabled(Title);
            }

            return CommandStatus.NotAvailable;
        }

        protected override async void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The uncatalogued items are copied into an array before the loop. Each is awaited in
            // turn, and an exception from one item does not stop the rest.
            IBaseItem[] items = ctx.SelectedItems.Select(r => r.Result).Where(r => !r.IsCatalogued).ToArray();
            foreach(IBaseItem item in items)
            {
                try
                {
                    await this.mItemsManager.CatalogueItemAsync(item).ConfigureAwait(false);
                }
                catch(Exception)
                {
                }
            }
        }
    }
}
