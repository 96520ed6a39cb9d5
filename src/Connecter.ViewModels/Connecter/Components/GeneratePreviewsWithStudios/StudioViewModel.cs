/*
 * A grid row view model for one preview rendering studio: it shows the studio's metadata, tracks
 * its download status, and runs the download, open-location and lightbox actions. The web client,
 * file system, notification queue, lightbox service and generation manager are all taken from the
 * parent list view model, which is also told when this row's selection changes. Status is worked
 * out from whether the studio has a file path, once in the constructor and again each time the
 * view loads. Each status change then sets or clears the status message and icon. The thumbnail is
 * loaded lazily through a delegate passed to the thumbnail view model.
 */
using Connecter.ViewModels;
using Connecter.ViewModels.Previews;

using Connecter.Components.Lightbox;
using sybelio.Diagnostics;
using sybelio.IO;

using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace Connecter.Components.GeneratePreviewsWithStudios
{
	internal class StudioViewModel : VirtualizedDataGridRowViewModelBase, IContainName
	{
		private readonly StudiosViewModelBase mParent;

		/// <summary>
		/// Starts as NotDownloaded, but the constructor replaces it straight away from the studio's
		/// file path.
		/// </summary>
		private StudioStatus mStudioStatus = StudioStatus.NotDownloaded;

		internal Web.IWebClient WebClient => mParent.WebClient;

		internal sybelio.IO.IFileSystem FileSystem => mParent.FileSystem;

		internal IPopupNotificationsQueue PopupNotificationsQueue => mParent.PopupNotificationsQueue;

		internal Lightbox.ILightboxPresenterService LightboxPresenterService => mParent.LightboxPresenterService;

		internal IItemPreviewWithStudioGenerationManager ItemPreviewWithStudioGenerationManager => mParent.ItemPreviewWithStudioGenerationManager;

		internal IPreviewRenderingStudio Studio { get; private set; }

		public string Name => Studio.Name;

		public string Description => Studio.Description;

		public string HostApp => ItemPreviewWithStudioGenerationManager.GetHostApp(Studio);

		public string Renderer => Studio.Renderer.Name;

		public string CreatedAt => Connecter.DateTimeExtensions.ToConnecterDateAndTime(Studio.CreatedAt);

		public string Author => Studio.Author;

		public string FileName => Studio.StudioFileName.Value;

		private bool mIsActionRunning;
		public bool IsActionRunning
		{
			get => mIsActionRunning;
			set
			{
				if (mIsActionRunning == value)
					return;

				mIsActionRunning = value;
				OnPropertyChanged();
			}
		}

		private bool mCanCancelAction;
		public bool CanCancelAction
		{
			get => mCanCancelAction;
			private set
			{
				if (mCanCancelAction == value)
					return;
				mCanCancelAction = value;
				OnPropertyChanged();
			}
		}

		public StudioStatus StudioStatus
		{
			get => mStudioStatus;
			set
			{
				if (mStudioStatus == value)
					return;

				mStudioStatus = value;
				OnPropertyChanged();
				// Runs after the property notification, so the message and icon always follow the
				// new status.
				OnStudioStatusChanged();
			}
		}

		/// <summary>
		/// Failed is the only status that shows an icon and a message; Downloading, Downloaded and
		/// NotDownloaded clear both.
		/// </summary>
		void OnStudioStatusChanged()
		{
			switch (StudioStatus)
			{
				case StudioStatus.Failed:
					StatusIconID = "MessageDialogWarningIconGeometry";
					StatusMessage = "Downloading studio failed";
					break;
				case StudioStatus.Downloading:
				case StudioStatus.Downloaded:
				case StudioStatus.NotDownloaded:
					StatusMessage = null;
					StatusIconID = null;
					break;
			}
		}

		private string mStatusMessage;
		public string StatusMessage
		{
			get => mStatusMessage;
			set
			{
				// string.Equals treats two nulls as equal, so clearing a message that is already
				// empty raises no notification.
				if (string.Equals(mStatusMessage, value))
					return;

				mStatusMessage = value;
				OnPropertyChanged();
			}
		}

		private string mStatusIconID;

		public string StatusIconID
		{
			get => mStatusIconID;
			set
			{
				if (string.Equals(mStatusIconID, value))
					return;

				mStatusIconID = value;
				OnPropertyChanged();
			}
		}

		public PreviewThumbnailViewModel ThumbnailViewModel { get; private set; }

		public sybelio.Presentation.WPF.Commands.DelegateCommand DownloadCommand { get; private set; }

		/// <summary>
		/// This is async void, so every exception has to be caught here; any exception from the
		/// manager call ends as Failed status with an error popup.
		/// </summary>
		private async void DownloadCommandAction()
		{
			StudiosActionStatus result;
			try
			{
				StudioStatus = StudioStatus.Downloading;
				result = await ItemPreviewWithStudioGenerationManager.DownloadStudioAsync(Studio);
				switch (result)
				{
					case StudiosActionStatus.Successful:
						StudioStatus = StudioStatus.Downloaded;
						PopupNotificationsQueue.PushNotification("Preview studio successfully downloaded.");
						break;
					case StudiosActionStatus.StudiosDirectoryNotSet:
						StudioStatus = StudioStatus.Failed;
						// This is set after the Failed status on purpose: the Failed transition
						// writes the generic text, and this line replaces it with the specific
						// cause; the reverse order would lose it.
						StatusMessage = "Studios library directory is not set!";
						PopupNotificationsQueue.PushWarnNotification("Studios library directory is not set!");
						break;
					case StudiosActionStatus.StudiosDirectoryMissingFromFS:
						StudioStatus = StudioStatus.Failed;
						StatusMessage = "Preview studios folder is missing or not accessible!\nClick on the \"SETTINGS\" button to manage.";
						PopupNotificationsQueue.PushWarnNotification("Preview studios folder is missing or not accessible!\nClick on the \"SETTINGS\" button to manage.");
						break;
				}
			}
			catch (Exception ex)
			{
				// Logging is queued on the thread pool and not awaited, so the status and popup
				// updates below run at once.
				Task.Run(() => Log.Error(ex, "Error while downloading studio"));
				StudioStatus = StudioStatus.Failed;
				PopupNotificationsQueue.PushErrorNotification("Downloading preview studio failed.");
			}
		}

		public sybelio.Presentation.WPF.Commands.DelegateCommand CancelActionCommand { get; private set; }

		private void CancelCommandAction()
		{
		}

		public sybelio.Presentation.WPF.Commands.DelegateCommand OpenStudioLocationCommand { get; private set; }

		private void OpenStudioLocationCommandAction()
		{
			// A non-empty path is the same rule that marks the studio as Downloaded, so the folder
			// can only be opened for downloaded studios.
			if (Studio.StudioFilePath.IsNotNullOrEmpty())
				WindowsUtils.OpenFileInExplorer(Studio.StudioFilePath);
		}

		public StudioViewModel(StudiosViewModelBase parent, IPreviewRenderingStudio studio)
		{
			mParent = parent;
			Studio = studio;

			// The thumbnail view model gets GetPreviewAsync as its image loader and OpenInLightbox
			// as its open action.
			ThumbnailViewModel = new PreviewThumbnailViewModel(GetPreviewAsync, OpenInLightbox);
			DownloadCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(DownloadCommandAction);
			CancelActionCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(CancelCommandAction);
			OpenStudioLocationCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(OpenStudioLocationCommandAction);
			// Known before the row is shown, so the download status filter sees it.
			RefreshStatusBasedOnStudio();
		}

		/// <summary>
		/// Re-announces only five text properties; HostApp, CreatedAt and the status are not raised
		/// here.
		/// </summary>
		internal void Refresh()
		{
			ThumbnailViewModel.ReloadThumbnailAsync();
			OnPropertyChanged(nameof(Name));
			OnPropertyChanged(nameof(Author));
			OnPropertyChanged(nameof(Renderer));
			OnPropertyChanged(nameof(FileName));
			OnPropertyChanged(nameof(Description));
		}

		/// <summary>
		/// The status is worked out again from the current file path each time the row's view
		/// loads.
		/// </summary>
		protected override void OnViewLoaded()
		{
			base.OnViewLoaded();
			ThumbnailViewModel.LoadThumbnailIfNotLoaded();
			RefreshStatusBasedOnStudio();
		}

		protected override void OnIsSelectedChanged()
		{
			base.OnIsSelectedChanged();
			// Tells the parent that this row's selection changed, so the parent can react to it.
			mParent.IsSelectedChanged(this);
		}

		/// <summary>
		/// This overwrites any status, Failed included: a failed row with no file path goes back to
		/// NotDownloaded when the view reloads.
		/// </summary>
		private void RefreshStatusBasedOnStudio()
		{
			if (Studio.StudioFilePath.IsNotNullOrEmpty())
				StudioStatus = StudioStatus.Downloaded;
			else
				StudioStatus = StudioStatus.NotDownloaded;
		}

		/// <summary>
		/// A URL source downloads the thumbnail bytes, and a file source prefers the thumbnail file
		/// and falls back to the full-size file when it is missing. Other source types give null.
		/// </summary>
		private async Task<BitmapSource> GetPreviewAsync()
		{
			switch (Studio.PreviewSource.Type)
			{
				case RenderingStudioPreviewSourceType.Url:
					var bytes = await WebClient.DownloadDataAsync(Studio.PreviewSource.ThumbnailUrl).ConfigureAwait(false);
					return BitmapSourceFactory.FromBytes(bytes);
				case RenderingStudioPreviewSourceType.FilePath:
					//Prioritize the thumbnail if it exists
					var filePath = Studio.PreviewSource.ThumbnailFilePath;
					var thumbnailExists = await FileSystem.FileExistsAsync(filePath).ConfigureAwait(false);
					if (!thumbnailExists)
						filePath = Studio.PreviewSource.FullSizeFilePath;

					// The stream is disposed as soon as the bitmap has been built from it.
					using (var stream = await FileSystem.OpenFileStreamForReadingAsync(filePath).ConfigureAwait(false))
						return BitmapSourceFactory.FromStream(stream);
				default:
					return null;
			}
		}

		/// <summary>
		/// This is async void, so exceptions are caught and only logged; no popup is shown. A URL
		/// source downloads the full-size image and tags it with the preview file name, while a
		/// file source passes the full-size path straight to the lightbox.
		/// </summary>
		private async void OpenInLightbox()
		{
			try
			{
				switch (Studio.PreviewSource.Type)
				{
					case RenderingStudioPreviewSourceType.Url:
						var bytes = await WebClient.DownloadDataAsync(Studio.PreviewSource.FullSizelUrl).ConfigureAwait(false);
						var bitmap = BitmapSourceFactory.FromBytes(bytes);
						await LightboxPresenterService.ShowAsync(new BitmapFromFileData(bitmap, Studio.PreviewFileName)).ConfigureAwait(false);
						break;
					case RenderingStudioPreviewSourceType.FilePath:
						await LightboxPresenterService.ShowAsync(Studio.PreviewSource.FullSizeFilePath).ConfigureAwait(false);
						break;
				}
			}
			catch (Exception ex)
			{
				Task.Run(() => Log.Error(ex, "Error while opening lightbox"));
			}
		}
	}
}
