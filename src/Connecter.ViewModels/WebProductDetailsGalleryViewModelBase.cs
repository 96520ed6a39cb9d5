/*
 * Holds gallery preview view models in an observable collection and exposes them through a
 * ListCollectionView. InitializePreviews fills the collection once from the product's image
 * previews and starts loading each thumbnail. ShowLightbox opens the lightbox at the requesting
 * preview's position in that view. Disposal empties the collection and disposes each preview.
 */
using System.Windows.Data;
using System.Collections.Generic;
using Connecter.Model.BusinessObjects.WebProducts;
using System.Collections.ObjectModel;
using Connecter.Model.BusinessObjects;
using Connecter.Components.Lightbox;
using System.Windows;
using Connecter.Model;

namespace Connecter.ViewModels
{
    internal class WebProductDetailsGalleryViewModelBase : BaseViewModel
    {
        protected readonly IWebProduct mWebProduct;
        protected readonly IWebProductPreviewsManager mPreviewsManager;
        protected readonly WebProductDetailsViewModel mContainingVM;
        protected readonly ILightboxPresenterService mLightboxPresenterService;

        /// <summary>
        /// Guards InitializePreviews so that the previews are only added once.
        /// </summary>
        protected bool mArePreviewsInitialized;

        protected readonly ObservableCollection<WebProductGalleryPreviewViewModelBase> mPreviews;
        protected readonly ListCollectionView mPreviewsCollectionView;

        public System.ComponentModel.ICollectionView Previews
        {
            get { return mPreviewsCollectionView; }
        }

        public WebProductDetailsGalleryViewModelBase(IWebProduct webproduct,
                    WebProductDetailsViewModel containingVM,
                    ILightboxPresenterService lightboxPresenterService)
        {
            mWebProduct = webproduct;
            mContainingVM = containingVM;
            mLightboxPresenterService = lightboxPresenterService;

            mPreviewsManager = Connecter.Composition.CompositionCore.Get<IWebProductPreviewsManager>();

            mPreviews = new ObservableCollection<WebProductGalleryPreviewViewModelBase>();
            mPreviewsCollectionView = new ListCollectionView(mPreviews);
        }
        internal virtual void InitializePreviews()
        {
            // A second call does nothing. The flag is set only after the loop finishes, so an
            // exception partway through leaves the previews to be added again.
            if (mArePreviewsInitialized)
                return;

            WebProductGalleryPreviewViewModelBase vm;

            foreach (IImagePreview preview in mWebProduct.GetImagePreviews())
            {
                vm = new WebProductGalleryPreviewViewModelBase(preview, mPreviewsManager, this);
                // The thumbnail load starts before the item is added to the collection.
                vm.LoadPreviewThumbnail();

                mPreviews.Add(vm);
            }

            mArePreviewsInitialized = true;
        }
        internal void ShowLightbox(WebProductGalleryPreviewViewModelBase requestingVM)
        {
            Connecter.Analytics.TrackFeature(Connecter.Analytics.Features.WebProducts_ShowLightbox);

            // The index is the item's position in the collection view, which the lightbox receives
            // as the starting preview.
            int idx = mPreviewsCollectionView.IndexOf(requestingVM);

            mLightboxPresenterService.Show(mWebProduct, idx, null);
        }
        protected override void OnDispose()
        {
            base.OnDispose();

            // A copy is taken because Clear empties mPreviews, and each item is then disposed
            // after it has been removed from the bound collection.
            var vms = new List<WebProductGalleryPreviewViewModelBase>(mPreviews);
            mPreviews.Clear();

            foreach (var vm in vms)
            {
                vm.Dispose();
            }
        }
    }
}
