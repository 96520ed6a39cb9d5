/*
 * Holds one preview thumbnail for binding. The image is fetched on demand through a supplied async
 * delegate, and ThumbnailStatus tracks the load. A command forwards to a supplied lightbox action.
 * Both delegates are optional; without them, loading and the command do nothing.
 */
using System;
using System.Windows;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using sybelio.IO;
using sybelio.Diagnostics;
using Connecter.Common;
using sybelio;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels.Previews
{
	internal class PreviewThumbnailViewModel : BaseViewModel
	{
		private readonly Func<Task<BitmapSource>> mGetThubnailAction;
		private ImageStatus mThumbnailStatus = ImageStatus.NotLoaded;
		private BitmapSource mThumbnail;
		private readonly Action mOpenPreviewInLightboxCommandAction;

		public ImageStatus ThumbnailStatus
		{
			get { return mThumbnailStatus; }
			set
			{
				if (mThumbnailStatus == value) return;
				mThumbnailStatus = value;
				OnPropertyChanged("ThumbnailStatus");
			}
		}

		public BitmapSource Thumbnail
		{
			get { return mThumbnail; }
			set { mThumbnail = value; OnPropertyChanged("Thumbnail");
}
		}

		public DelegateCommand OpenPreviewInLightboxCommand { get; private set; }

		/// <summary>
		/// Exceptions from the supplied action are caught and logged on a thread-pool task, so a
		/// failing action does not propagate out of the command.
		/// </summary>
		protected virtual void OpenPreviewInLightboxCommandAction()
		{
			if (mOpenPreviewInLightboxCommandAction != null)
			{
				try
				{
					mOpenPreviewInLightboxCommandAction();
				}
				catch (Exception exception)
				{
					Task.Run(() => Log.Error(exception, "Error while calling openPreviewInLightboxCommandAction"));
				}
			}
		}


		public PreviewThumbnailViewModel(Func<Task<BitmapSource>> getThumbnaiAction = null, Action openPreviewInLightboxCommandAction = null)
		{
			mGetThubnailAction = getThumbnaiAction;
			mOpenPreviewInLightboxCommandAction = openPreviewInLightboxCommandAction;
			this.OpenPreviewInLightboxCommand = new DelegateCommand(OpenPreviewInLightboxCommandAction);
		}


		public void LoadThumbnailIfNotLoaded()
		{
			// Only a NotLoaded status starts a load, so Loading, Loaded, Unknown and Failed are
			// left alone and repeated calls don't refetch. The returned task is not awaited, so
			// this returns at the first await.
			if (ThumbnailStatus == ImageStatus.NotLoaded && ThumbnailStatus != ImageStatus.Loading)
			{
				ReloadThumbnailAsync();
			}
		}

		public virtual async Task ReloadThumbnailAsync()
		{
			if (mGetThubnailAction != null)
			{
				try
				{
					// Status becomes Loading before the await, so calls made while the fetch is
					// pending see it and skip.
					ThumbnailStatus = ImageStatus.Loading;

					BitmapSource thumbnail = await mGetThubnailAction();

					if (thumbnail != null)
					{
						Thumbnail = thumbnail;
						ThumbnailStatus = ImageStatus.Loaded;
					}
					else
					{
						Thumbnail = null;
						// A null result is not a failure; Unknown keeps it apart from Failed.
						ThumbnailStatus = ImageStatus.Unknown;
					}
					
				}
				catch (OperationCanceledException)
				{
					Thumbnail = null;
					// Cancellation returns to NotLoaded, so the next LoadThumbnailIfNotLoaded
					// call tries again.
					ThumbnailStatus = ImageStatus.NotLoaded;
				}
				catch (Exception)
				{
					// Any other error clears the image and marks Failed, which
					// LoadThumbnailIfNotLoaded will not retry; only ReloadThumbnailAsync does.
					Thumbnail = null;
					ThumbnailStatus = ImageStatus.Failed;
				}

			}

		}


	}


}
