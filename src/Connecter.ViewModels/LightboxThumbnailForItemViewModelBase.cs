/*
 * Lightbox thumbnail tied to a specific item. Whether its preview can be removed comes from the
 * item previews manager's policy, and removal asks the lightbox to drop the preview with the None
 * option.
 */
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;


namespace Connecter.ViewModels
{
    abstract class LightboxThumbnailForItemViewModelBase : LightboxThumbnailBaseViewModel
    {
        readonly IItemPreviewsManager mItemPreviewsManager;

        readonly IBaseItem mItem;
        public IBaseItem Item { get { return mItem; } }

        public override bool IsRemovingPreviewSupported
        {
            // The policy is queried on every read, so the answer follows the current policy rather
            // than a value fixed at construction.
            get { return mItemPreviewsManager.GetPolicy(mPreview).CanBeRemoved; }
        }


        protected override void RemovePreviewAction()
        {
            mContainingVM.RemovePreview(this, RemovePreviewsFromItemOptions.None);
        }

        protected override bool CanRemovePreview()
        {
            return IsRemovingPreviewSupported;
        }

        public LightboxThumbnailForItemViewModelBase(IImagePreview preview, IBaseItem item,
            LightboxViewModel containingVM, IItemPreviewsManager previewsManager)
            : base(preview, containingVM, previewsManager)
        {
            mItem = item;
            // The same manager goes to the base as IPreviewsManager and is kept here with its item
            // type for policy queries.
            mItemPreviewsManager = previewsManager;
        }
    }
}
