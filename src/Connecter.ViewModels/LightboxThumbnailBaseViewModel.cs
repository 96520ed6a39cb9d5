/*
 * Shared base for lightbox thumbnails that wrap an IImagePreview. Thumbnail and full-size images
 * are fetched through IPreviewsManager, each with its own cancellable TaskMonitor, and the results
 * are mapped onto the inherited image and status properties. It also watches the preview's Index
 * and asks the containing lightbox to refresh its collection view when the index changes. Derived
 * classes decide whether a preview can be removed and what removal does, and RemovePreviewCommand
 * uses both.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Linq;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels
{
	abstract class LightboxThumbnailBaseViewModel : PreviewContainingViewModelBase
	{
		public override IImagePreview MainImagePreview { get { return mPreview; } }

		protected IPreviewsManager mPreviewsManager;
		protected LightboxViewModel mContainingVM;
		protected readonly IImagePreview mPreview;
		protected TaskMonitor<ImageResult> mThumbnailTaskMonitor;
		protected TaskMonitor<ImageResult> mFullSizeTaskMonitor;




		public LightboxThumbnailBaseViewModel(IImagePreview preview, LightboxViewModel containingVM, IPreviewsManager previewsManager)
		{
			mPreview = preview;
			mContainingVM = containingVM;
			mPreviewsManager = previewsManager;
			// The command is bound to the abstract RemovePreviewAction and CanRemovePreview
			// members that the derived class supplies.
			mRemovePreviewCommand = new DelegateCommand(RemovePreviewAction, CanRemovePreview);
			// This subscription keeps the view model attached to the preview until OnDispose
			// removes the handler.
			mPreview.PropertyChanged += OnPreviewPropertyChangedEventHandler;
		}

		internal void LoadPreviewThumbnail()
		{
			// An earlier request is cancelled and its monitor dropped before the new one starts,
			// so only one thumbnail load is tracked.
			CancelAnyUnfinishedThumbnailLoading();
			PreviewThumbnailStatus = ImageStatus.LoadingPreview;
			mThumbnailTaskMonitor = new TaskMonitor<ImageResult>();

			var previewThumbnailTask = mPreviewsManager.GetPreviewThumbnailAsync(MainImagePreview, mThumbnailTaskMonitor.CancellationToken);
			// Both loads map results the same way. An image gives PreviewLoadingDone. No image
			// gives ImageMissing if the result says the image is missing, and Error otherwise. An
			// exception gives Error.
			mThumbnailTaskMonitor.AttachTo(previewThumbnailTask)
				.CaptureContext()
				.OnError(ex => PreviewThumbnailStatus = ImageStatus.Error)
				.WhenDone(result =>
				{
					var img = result.Image;
					if (img != null)
					{
						PreviewThumbnail = img;
						PreviewThumbnailStatus = ImageStatus.PreviewLoadingDone;
					}
					else
						PreviewThumbnailStatus = result.IsImageMissing ? ImageStatus.ImageMissing : ImageStatus.Error;
				});
		}

		internal void LoadPreviewFullSize()
		{
			CancelAnyUnfinishedFullsizeLoading();
			PreviewFullSizeStatus = ImageStatus.LoadingPreview;
			mFullSizeTaskMonitor = new TaskMonitor<ImageResult>();

			// Here the full-size load uses the same ImageResult type as the thumbnail, so missing
			// files are detected through IsImageMissing.
			var fullSizePreviewTask = mPreviewsManager.GetPreviewFullSizeAsync(MainImagePreview, mFullSizeTaskMonitor.CancellationToken);
			mFullSizeTaskMonitor.AttachTo(fullSizePreviewTask)
				.CaptureContext()
				.OnError(ex => PreviewFullSizeStatus = ImageStatus.Error)
				.WhenDone(result =>
				{
					var img = result.Image;
					if (img != null)
					{
						PreviewFullSize = img;
						PreviewFullSizeStatus = ImageStatus.PreviewLoadingDone;
					}
					else
						PreviewFullSizeStatus = result.IsImageMissing ? ImageStatus.ImageMissing : ImageStatus.Error;
				});
		}

		void CancelAnyUnfinishedThumbnailLoading()
		{
			if (mThumbnailTaskMonitor != null)
			{
				mThumbnailTaskMonitor.CancelTask();
				mThumbnailTaskMonitor = null;
			}
		}

		void CancelAnyUnfinishedFullsizeLoading()
		{
			if (mFullSizeTaskMonitor != null)
			{
				mFullSizeTaskMonitor.CancelTask();
				mFullSizeTaskMonitor = null;
			}
		}

		void OnPreviewPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			// PropertyChanged may be raised on any thread, so the check and the refresh are queued
			// on the lightbox's dispatcher. Changes to other properties are ignored.
			mContainingVM.Dispatcher.BeginInvoke(delegate
			{
				// The name is taken from an expression rather than a literal, so it follows the
				// actual name of the Index property.
				if (e.PropertyName == ExpressionsUtils.GetPropertyName(
					() => mPreview.Index))
				{
					mContainingVM.RefreshCollectionView();
				}
			});
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Unhooking the handler means the preview no longer holds this view model through it
			// after disposal.
			mPreview.PropertyChanged -= OnPreviewPropertyChangedEventHandler;
			CancelAnyUnfinishedThumbnailLoading();
			CancelAnyUnfinishedFullsizeLoading();
		}

		public abstract bool IsRemovingPreviewSupported { get; }
		protected abstract void RemovePreviewAction();
		protected abstract bool CanRemovePreview();
		protected DelegateCommand mRemovePreviewCommand;
		public ICommand RemovePreviewCommand { get { return mRemovePreviewCommand; } }
	}
}
