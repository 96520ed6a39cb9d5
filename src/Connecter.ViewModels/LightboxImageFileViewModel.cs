/*
 * Lightbox view model for a plain image file that has no preview object behind it. It loads a
 * low-priority thumbnail and a full-size bitmap through IPreviewsProvider, each tracked by its own
 * TaskMonitor. A new load or disposal cancels the load in flight, and each outcome is mapped onto
 * an ImageStatus property for binding. Preview removal is reported as unsupported, and its command
 * does nothing.
 */
using System.Windows.Media.Imaging;
using Connecter.Model;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels
{
	class LightboxImageFileViewModel : BaseViewModel, ILightBoxImageViewModel
	{

		internal IO.FilePath FilePath { get; private set; }

		readonly IPreviewsProvider mPreviewsProvider;
		TaskMonitor<ImageResult> mThumbnailTaskMonitor;
		TaskMonitor<GeneratePreviewResult> mFullSizeTaskMonitor;

		public LightboxImageFileViewModel(IO.FilePath filePath, IPreviewsProvider previewsProvider)
		{
			FilePath = filePath;

			mPreviewsProvider = previewsProvider;

			// A no-op command is kept so that bindings to RemovePreviewCommand still find an
			// ICommand.
			mRemovePreviewCommand = new DelegateCommand(() => { });
		}

		BitmapSource mPreviewThumbnail;
		public BitmapSource PreviewThumbnail
		{
			get { return mPreviewThumbnail; }
			private set
			{
				// Unlike the status properties, the bitmap properties raise PropertyChanged on
				// every assignment, even when the value is the same.
				mPreviewThumbnail = value;
				OnPropertyChanged(() => PreviewThumbnail);
			}
		}

		BitmapSource mPreviewFullSize;
		public BitmapSource PreviewFullSize
		{
			get { return mPreviewFullSize; }
			protected set
			{
				mPreviewFullSize = value;
				OnPropertyChanged(() => PreviewFullSize);
			}
		}

		ImageStatus mPreviewThumbnailStatus;
		public ImageStatus PreviewThumbnailStatus
		{
			get { return mPreviewThumbnailStatus; }
			set
			{
				// Equal values are ignored, so bindings get no redundant notifications.
				if (mPreviewThumbnailStatus == value)
					return;

				mPreviewThumbnailStatus = value;
				OnPropertyChanged(() => PreviewThumbnailStatus);
			}
		}

		ImageStatus mPreviewFullSizeStatus;
		public ImageStatus PreviewFullSizeStatus
		{
			get { return mPreviewFullSizeStatus; }
			set
			{
				if (mPreviewFullSizeStatus == value)
					return;

				mPreviewFullSizeStatus = value;
				OnPropertyChanged(() => PreviewFullSizeStatus);
			}
		}

		internal void LoadPreviewThumbnail()
		{
			// The earlier request is cancelled and its monitor dropped before a new one starts, so
			// at most one thumbnail load is tracked at a time.
			CancelAnyUnfinishedThumbnailLoading();
			PreviewThumbnailStatus = ImageStatus.LoadingPreview;
			mThumbnailTaskMonitor = new TaskMonitor<ImageResult>();

			var previewThumbnailTask = mPreviewsProvider.GetThumbnailAsync(FilePath,
				mThumbnailTaskMonitor.CancellationToken,
				ThumbnailGenerationFlags.LowPriority);
			// Callbacks run on the captured context. A bitmap gives PreviewLoadingDone. No bitmap
			// gives ImageMissing when the result marks the file as missing, and Error otherwise.
			// An exception also gives Error.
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
			mFullSizeTaskMonitor = new TaskMonitor<GeneratePreviewResult>();

			// The full-size result is a GeneratePreviewResult, so a missing file is detected from
			// Status == MissingImage rather than a flag. No priority flag is passed.
			var fullSizePreviewTask = mPreviewsProvider.GetFullSizeImageAsync(FilePath, mFullSizeTaskMonitor.CancellationToken);
			mFullSizeTaskMonitor.AttachTo(fullSizePreviewTask)
				.CaptureContext()
				.OnError(ex => PreviewFullSizeStatus = ImageStatus.Error)
				.WhenDone(result =>
				{
					var img = result.Bitmap;
					if (img != null)
					{
						PreviewFullSize = img;
						PreviewFullSizeStatus = ImageStatus.PreviewLoadingDone;
					}
					else
						PreviewFullSizeStatus = result.Status == ImageGenerationStatus.MissingImage ? ImageStatus.ImageMissing : ImageStatus.Error;
				});
		}

		void CancelAnyUnfinishedThumbnailLoading()
		{
			if (mThumbnailTaskMonitor != null)
			{
				mThumbnailTaskMonitor.CancelTask();
				// Clearing the field makes repeated calls do nothing, for example a later load
				// followed by disposal.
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

		protected override void OnDispose()
		{
			base.OnDispose();

			// Disposal cancels both pending loads.
			CancelAnyUnfinishedThumbnailLoading();
			CancelAnyUnfinishedFullsizeLoading();
		}

		public bool IsRemovingPreviewSupported { get { return false; } }

		readonly DelegateCommand mRemovePreviewCommand;
		public System.Windows.Input.ICommand RemovePreviewCommand { get { return mRemovePreviewCommand; } }
	}
}
