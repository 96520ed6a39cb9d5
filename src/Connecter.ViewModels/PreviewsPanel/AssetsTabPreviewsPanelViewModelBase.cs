/*
 * Shared base for preview-panel tabs that list asset view models. It owns the item collection with
 * a collection view over it, a selection collection, thumbnail sizing values, and a lock and
 * cancellation source for derived classes' load operations. Selection changes flow from the
 * CollectionChanged event of SelectedItems through the virtual OnSelectedItemsCollectionChanged to
 * SelectedFile, which publishes a selection-changed event on the message bus. When the tab becomes
 * inactive the selection is copied, and it is reapplied when the tab becomes active again; ending
 * the session discards the copy.
 */
namespace Connecter.ViewModels.PreviewsPanel {
	using sybelio;
	using sybelio.Collections;
	using sybelio.Presentation.WPF.Commands;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.Linq;
	using System.Threading;
	using System.Windows.Data;
	using Connecter.Model;
	using Connecter.ViewModels.Gallery;
	using Connecter.Threading;

	internal abstract class AssetsTabPreviewsPanelViewModelBase<TViewModel> : PreviewsPanelTabViewModel where TViewModel : BaseViewModel {
		protected readonly AsyncLock mOperationsLock = new AsyncLock();

		/// <summary>
		/// Null when no operation is running; CancelCurrentOperation cancels, disposes and nulls
		/// it, so calling it again is harmless.
		/// </summary>
		protected CancellationTokenSource mCancellationTokenSource;
		private IPreviewInfo mSelectedFile;
		/// <summary>
		/// Copy of SelectedItems taken when the tab was deactivated, used to reselect those items
		/// on reactivation; it is null before the first deactivation and after a session ends.
		/// </summary>
		private IEnumerable<BaseViewModel> mSelectedItemsState;
		protected readonly ObservableCollectionEx<TViewModel> mItems;
		protected readonly ListCollectionView mItemsCollectionView;
        private double mThumbWidth;
        private double mThumbHeightOffset;

		protected AssetsTabPreviewsPanelViewModelBase(ICurrentStateService stateService) : base(stateService) {
			mThumbWidth = 170;
			mThumbHeightOffset = GalleryViewModelHelper.DetermineItemThumbnailHeightOffset(GalleryThumbSize.Small);
			FriendlyStateViewModel = new FriendlyStateViewModel();
			mItems = new ObservableCollectionEx<TViewModel>();
            mItemsCollectionView = new ListCollectionView(mItems);
			SelectedItems = new ObservableCollectionEx<BaseViewModel>();
			SelectedItems.CollectionChanged += OnSelectedItemsCollectionChangedEventHandler;
		}

		protected IPreviewInfo SelectedFile {
			get { return mSelectedFile; }
			set {
				// The reference comparison means that assigning the same preview object again
				// publishes nothing, so subscribers only see real changes.
				if (ReferenceEquals(mSelectedFile, value)) {
					return;
				}
				mSelectedFile = value;
				MessageBus.PublishEvent(new PreviewsPanelTabImageSelectionChanged(this, mSelectedFile));
			}
		}

		public ObservableCollectionEx<BaseViewModel> SelectedItems { get; private set; }

		public System.ComponentModel.ICollectionView Items {
            get { return mItemsCollectionView; }
        }
        internal IEnumerable<TViewModel> ItemsInternal { get { return mItems; } }
        /// <summary>
        /// Enumerates through the collection view, so the order follows any sorting or filtering
        /// applied to the view rather than the insertion order of mItems.
        /// </summary>
        internal IEnumerable<TViewModel> EnumerateOrderedItemsInternal { get { return mItemsCollectionView.Cast<TViewModel>(); } }

		public IEnumerable<TViewModel> SelectedItemsInternal { get { return SelectedItems.Cast<TViewModel>(); } }

		#region ThumbWidth
		public double ThumbWidth {
			get { return mThumbWidth; }
			set {
				if (DoubleUtil.AreClose(mThumbWidth, value)) {
					return;
				}
				mThumbWidth = value;
                OnPropertyChanged("ThumbWidth");
			}
		}
		#endregion ThumbWidth

		#region ThumbHeightOffset
		public double ThumbHeightOffset {
			get { return mThumbHeightOffset; }
			private set {
				if (DoubleUtil.AreClose(mThumbHeightOffset, value)) {
					return;
				}
				mThumbHeightOffset = value;
                OnPropertyChanged("ThumbHeightOffset");
			}
		}
		#endregion

		#region OnIsActiveTabChanged
		protected override void OnIsActiveTabChanged() {
			base.OnIsActiveTabChanged();
			if (IsActiveTab) {
				if (mSelectedItemsState != null) {
					// Only items in the saved copy that implement ISelectable are reselected; the
					// others are skipped.
					foreach (var buildableViewModel in mSelectedItemsState.OfType<ISelectable>()) {
						buildableViewModel.IsSelected = true;
					}
				}
			} else {
				// ToArray makes a copy, so changes to SelectedItems while the tab is inactive do
				// not alter the saved state.
				mSelectedItemsState = SelectedItems.ToArray();
			}
		}
		#endregion
		#region OnEndSession
		protected override void OnEndSession() {
			base.OnEndSession();
			mSelectedItemsState = null;
		}
		#endregion
		#region ClearItems
		protected void ClearItems() {
			// Each item is disposed before the collection is cleared, because Clear alone would
			// drop the items without releasing them.
			foreach (TViewModel viewModel in mItems) {
				viewModel.Dispose();
			}
			mItems.Clear();
		}
		#endregion ClearItems
        
		#region CancelCurrentOperation
		protected void CancelCurrentOperation() {
			if (mCancellationTokenSource != null) {
				mCancellationTokenSource.Cancel();
				mCancellationTokenSource.Dispose();
				mCancellationTokenSource = null;
			}
		}
		#endregion

		#region OnSelectedItemsCollectionChanged
		protected virtual void OnSelectedItemsCollectionChanged(NotifyCollectionChangedEventArgs e) {
			// The last item in the selection becomes the selected file; an empty selection, or a
			// last item that is not an IPreviewInfo, sets it to null.
			SelectedFile = SelectedItems.LastOrDefault() as IPreviewInfo;
		}

		private void OnSelectedItemsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e) {
			OnSelectedItemsCollectionChanged(e);
		}
		#endregion

		public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }
	}
}
