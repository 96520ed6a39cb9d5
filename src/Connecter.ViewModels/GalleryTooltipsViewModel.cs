/*
 * Routes tooltip messages from the mediator to the item view models of the gallery's current
 * pipeline. A can-show query is refused when there is no pipeline, when any view model already
 * shows a tooltip, or when no view model contains the item; otherwise the gallery decides through
 * a CanShowTooltipRequest. Show messages go to the first view model that contains the item, and
 * close messages hide every tooltip that is showing.
 */
using Connecter.Messaging;
using System.Linq;

namespace Connecter.ViewModels
{
    internal class GalleryTooltipsViewModel
    {
        private readonly GalleryViewModel mGalleryViewModel;
         
        public GalleryTooltipsViewModel(GalleryViewModel galleryViewModel)
        {
            mGalleryViewModel = galleryViewModel;

            IMessageMediator messageMediator = mGalleryViewModel.MessageMediator;
            messageMediator.RegisterHandler<ShowItemTooltipMessage>(OnShowItemTooltipMessagehandler);
            messageMediator.RegisterHandler<CloseItemTooltipMessage>(OnHideItemTooltipMessageHandler);
            messageMediator.RegisterHandler<CanShowItemTooltipMessage>(OnCanShowItemTooltipMessagehandler);
        }

        /// <summary>
        /// Read from the gallery on every access, so the handlers always use whichever pipeline is
        /// current.
        /// </summary>
        private ItemsViewPipeline CurrentPipeline
        {
            get
            {
                return mGalleryViewModel.CurrentPipeline;
            }
        }

        private void OnCanShowItemTooltipMessagehandler(CanShowItemTooltipMessage message)
        {
            if(CurrentPipeline == null)
            {
                message.CanShow = false;
                return;
            }

            if (CurrentPipeline.ItemsToViewModelsStage.Items.Any(v => v.IsShowingGalleryItemTooltip))
            {
                // Only one item can show a tooltip at a time
                message.CanShow = false;
                return;
            }

            var itemViewModel = CurrentPipeline.ItemsToViewModelsStage.Items.FirstOrDefault(i => i.ContainsItem(message.Item));
            if (itemViewModel != null)
            {
                // The answer is read back from the request after the gallery has handled it.
                var canShowTooltipRequest = new CanShowTooltipRequest(itemViewModel);
                mGalleryViewModel.RequestCanShowTooltip(canShowTooltipRequest);
                message.CanShow = canShowTooltipRequest.CanShow;
            }
            else
            {
                message.CanShow = false;
            }
        }
        
        private void OnShowItemTooltipMessagehandler(ShowItemTooltipMessage message)
        {
            if (CurrentPipeline == null)
            {
                return;
            }

            // Only the first view model that contains the item gets the tooltip.
            var itemViewModel = CurrentPipeline.ItemsToViewModelsStage.Items.FirstOrDefault(i => i.ContainsItem(message.Item));
            if (itemViewModel != null)
            {
                itemViewModel.ShowTooltip(message.TooltipData);
            }
        }

        private void OnHideItemTooltipMessageHandler(CloseItemTooltipMessage message)
        {
            if (CurrentPipeline == null)
            {
                return;
            }

            // ToArray collects the matching view models before any of them is hidden, so the loop
            // does not re-evaluate the filter while tooltip states change.
            foreach (var viewModel in CurrentPipeline.ItemsToViewModelsStage.Items.Where(i => i.IsShowingGalleryItemTooltip).ToArray())
            {
                viewModel.HideTooltip();
            }
        }
    }
}
