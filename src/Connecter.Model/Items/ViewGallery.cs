/*
 * A shared MEF context-menu command that opens the lightbox preview for the target item. It passes
 * the PreviewAsset shortcut to its base class and declares a double-click priority. GetStatus
 * hides it when more than one item is selected or a lightbox is already open. OnExecute asks the
 * context for its client. An IItemsView gets a sequence over that view and is refocused afterwards
 * if the selection changed. An ISupportItemsSelection client gets its own sequence. The
 * alternative action shows only the target item. Errors while opening are logged.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.Lightbox;
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemsContextMenuCommand))]
    class ViewGallery : ItemsContextMenuCommandBase
    {
        /// <summary>
        /// Passed to each lightbox sequence it builds.
        /// </summary>
        private readonly IItemTypeSystem mItemTypeSystem;
        private readonly ILightboxPresenterService mLightboxPresenter;

        public override string ID
        {
            get { return "ViewGallery"; }
        }

        public override double OrderingPriority
        {
            get { return ItemsContextMenuCommandsOrdering.ViewGallery; }
        }

        public override ItemsContextMenuCommandType CommandType
        {
            get { return ItemsContextMenuCommandType.PreviewAsset; }
        }

        /// <summary>
        /// Priority used when this command competes to handle a mouse double-click on items.
        /// </summary>
        public override Priority MouseDoubleClickPriority
        {
            get { return ItemsContextMenuMouseDoubleClickPriorities.ViewGallery; }
        }

        [ImportingConstructor]
        public ViewGallery(IItemTypeSystem itemTypeSystem, ILightboxPresenterService lightboxService) 
            : base(new []{CommandShortcuts.PreviewAsset})
        {
            mItemTypeSystem = itemTypeSystem;
            mLightboxPresenter = lightboxService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Hidden when a lightbox is already open, so a second one is not stacked over it.
            if (ctx.SelectedItems.Count() > 1 || this.mLightboxPresenter.IsLightboxOpened)
            {
                return CommandStatus.NotAvailable;
            }

            return new CommandStatus("Preview Asset", CommandAvailability.Enabled);
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            // The item is read once, outside the lambdas, so the client callback and the
            // alternative action share the same target.
            IBaseItem item = ctx.Target.Item;

            // OnClient takes two delegates: one that receives the client, and ShowForItemOnly as
            // the alternative action.
            ctx.OnClient(c =>
                {
                    // IItemsView is tried before ISupportItemsSelection. A client that is neither
                    // gets nothing shown.
                    var view = c as IItemsView;
                    if (view != null)
                    {
                        Show(item, view);
                    }
                    else 
                    {
                        var client = c as ISupportItemsSelection;
                        if (client != null)
                        {
                            Show(item, client);
                        }
                    }
                },
                () => ShowForItemOnly(item));
        }

        private void ShowForItemOnly(IBaseItem item)
        {
            try
            {
                // The try covers only exceptions thrown while starting ShowAsync; the returned
                // task is not awaited.
                this.mLightboxPresenter.ShowAsync(item);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to open the Lightbox");
            }
        }

        void Show(IBaseItem item, IItemsView itemsView)
        {
            try
            {
                var sequence = new ItemsViewLightBoxSequence(item, itemsView, this.mItemTypeSystem);
                // After the lightbox finishes, the view is focused on the sequence's current item,
                // but only if the selection changed while browsing.
                this.mLightboxPresenter.ShowAsync(sequence).CaptureContext().WhenDone(() =>
                    {
                        if (sequence.HasChangedSelection)
                        {
                            itemsView.Focus(sequence.CurrentItem);
                        }
                    });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to open the Lightbox");
            }
        }

        private void Show(IBaseItem item, ISupportItemsSelection client)
        {
            try
            {
                var sequence = new ISupportItemsSelectionLightBoxSequence(item, client, this.mItemTypeSystem);
                // Unlike the IItemsView overload, this one does not refocus anything after the
                // lightbox closes.
                this.mLightboxPresenter.ShowAsync(sequence);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to open the Lightbox");
            }
        }
    }
}
