/*
 * Provides a context-menu command that previews two or more selected items in the lightbox. It is
 * exported as a shared IItemsContextMenuCommand and reports itself unavailable while a lightbox is
 * open or fewer than two items are selected. On execution it records feature use, wraps the
 * selected results in an ItemsLightboxSequence and asks the presenter to show it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using Connecter.Components.Lightbox;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.Model.Items
{
    [Export(typeof(IItemsContextMenuCommand))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ViewGalleryForItemsSelection : ItemsContextMenuCommandBase
    {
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

        [ImportingConstructor]
        public ViewGalleryForItemsSelection(IItemTypeSystem itemTypeSystem, ILightboxPresenterService lightboxService)
        {
            mItemTypeSystem = itemTypeSystem;
            mLightboxPresenter = lightboxService;
        }

        public override CommandStatus GetStatus(ItemsContextMenuCommandContext ctx)
        {
            // Hides the command both while a lightbox is already shown and when the selection has
            // fewer than two entries.
            if (mLightboxPresenter.IsLightboxOpened || !CanShowGallery(ctx.SelectedItems))
            {
                return CommandStatus.NotAvailable;
            }

            return new CommandStatus(title: "Preview Selection");
        }

        protected override void OnExecute(ItemsContextMenuCommandContext ctx)
        {
            try
            {
                Analytics.TrackFeature(Analytics.Features.Files_ShowLightbox);

                // Only the Result of each selection entry is passed on, copied into an immutable
                // array for the sequence.
                var sequence = new ItemsLightboxSequence(ctx.SelectedItems.Select(r => r.Result).ToImmutableArray(), mItemTypeSystem);
                // The returned task is not awaited, so only exceptions thrown before ShowAsync
                // returns reach the catch below.
                mLightboxPresenter.ShowAsync(sequence);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while trying to open the Lightbox");
            }
        }

        private bool CanShowGallery(IEnumerable<ItemSupplyResult> items)
        {
            // A single selected item gives a count of 1, so no gallery is offered for it.
            return !mLightboxPresenter.IsLightboxOpened
                && items.Count() > 1;
        }
    }
}
