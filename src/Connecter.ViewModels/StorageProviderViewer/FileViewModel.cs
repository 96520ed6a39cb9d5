/*
 * Represents one file in the storage provider viewer and offers three commands: share the file,
 * download it unchanged, or download it GZip-compressed. Services and dialogs are not stored here;
 * each access reads them from the parent viewer view model, so they always match what the parent
 * currently holds. Both download commands share the DownloadFile path. That path asks for a target
 * folder, fetches the content through the folders service, writes it with the file system, and
 * reports progress and outcome as popup notifications. Each async action catches its own
 * exceptions, logs them and shows an error notification.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Services;
using System;
using Connecter.Components.StorageProviderViewer;
using sybelio.IO;
using System.Threading.Tasks;
using Connecter.Compression;

namespace Connecter.ViewModels.StorageProviderViewer
{
	internal class FileViewModel : StorageItemViewModelBase
	{
		// --------------------------------------------------------------------
		#region Properties
		// --------------------------------------------------------------------

		internal StorageFile StorageFile {
			get;
			private set;
		}

		/// <summary>
		/// Forwarded from the parent rather than stored, like the two dialog properties below.
		/// </summary>
		IFileSystem FileSystem {
			get { return mParent.FileSystem; }
		}

		ITextInputDialog TextInputDialog {
			get { return mParent.TextInputDialog; }
		}

		IFolderBrowserDialog FolderBrowserDialog {
			get { return mParent.FolderBrowserDialog; }
		}

		#endregion Properties

		// --------------------------------------------------------------------
		#region Constructor
		// --------------------------------------------------------------------

		public FileViewModel(StorageProviderViewerViewModel parent, StorageFile storageFile) : base(parent, storageFile)
		{
			// Kept as the typed StorageFile next to the base class's StorageItem, so file-only
			// members such as FilePath are reachable without a cast.
			StorageFile = storageFile;
			ShareFileCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(ShareFileCommandAction);
			DownloadFileCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(DownloadFileCommandAction);
			DownloadCompressedFileCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(DownloadCompressedFileCommandAction);
		}

		#endregion Constructor

		// --------------------------------------------------------------------
		#region Public Commands
		// --------------------------------------------------------------------

		//ShareFile
		public sybelio.Presentation.WPF.Commands.DelegateCommand ShareFileCommand { get; private set; }

		/// <summary>
		/// Asks the folders service to share the file, then shows the returned path in a text input
		/// dialog so the user can read or copy it.
		/// </summary>
		async void ShareFileCommandAction()
		{
			PopupNotificationsQueue.PushNotification("Sharing file started");
			try
			{
				var filePath = await StorageProviderFoldersService.ShareFileAsync(StorageFile);
				PopupNotificationsQueue.PushNotification("Sharing file finished");

				// The finished notification has already been pushed by this point, so a null or
				// empty path is reported as a separate error dialog rather than as an exception.
				if (StringUtil.IsNullOrEmpty(filePath))
				{
					await MessageDialog.ShowErrorAsync("Sharing failed");
					return;
				}

				var options = new TextInputDialogOptions("Path");
				options.InitialText = filePath;
				// The whole path is preselected in the dialog, so copying it needs no manual
				// selection.
				options.TextSelection = TextSelectionRange.WholeText(filePath);
				await TextInputDialog.ShowDialogAsync(options);
			}
			catch (Exception ex)
			{
				sybelio.Diagnostics.Log.Error(ex, "Error while sharing file");
				PopupNotificationsQueue.PushErrorNotification("Sharing file failed", null);
			}
		}

		//DownloadFile
		public sybelio.Presentation.WPF.Commands.DelegateCommand DownloadFileCommand { get; private set; }

		void DownloadFileCommandAction()
		{
			DownloadFile();
		}

		public sybelio.Presentation.WPF.Commands.DelegateCommand DownloadCompressedFileCommand { get; private set; }

		void DownloadCompressedFileCommandAction()
		{
			// Passing GZip makes DownloadFile call the compressed overload of the folders service.
			DownloadFile(CompressionServices.GZip);
		}

		/// <summary>
		/// A null compressionService means a plain download. If the folder dialog yields a null or
		/// empty path, for example after a cancel, the method returns before any notification or
		/// service call.
		/// </summary>
		async void DownloadFile(ICompressionService compressionService = null)
		{
			var folderPath = await FolderBrowserDialog.BrowseForFolderAsync("Select folder").ConfigureAwait(false);

			if (!folderPath.IsNullOrEmpty())
			{
				PopupNotificationsQueue.PushNotification("Downloading file started");
				try
				{
					DownloadFileContentResult downloadFileContentResult = null;

					// Null selects the overload without compression; any other service is handed
					// to the overload that takes it.
					if (compressionService == null)
						downloadFileContentResult = await StorageProviderFoldersService.DownloadFileContentAsync(StorageFile).ConfigureAwait(false);
					else
						downloadFileContentResult = await StorageProviderFoldersService.DownloadFileContentAsync(StorageFile, compressionService).ConfigureAwait(false);

					// An unsuccessful result shows the same error notification as an exception
					// does, but writes no log entry.
					if (downloadFileContentResult.IsSuccessful)
					{
						// The local target is the remote file's name inside the chosen folder,
						// e.g. remote report.txt and folder C:\Temp give C:\Temp\report.txt.
						var filePath = folderPath.GetFilePath(StorageFile.FilePath.FileName);
						FileSystem.WriteDataToFile(filePath, downloadFileContentResult.FileContent);
						// The button callback captures filePath, so the explorer opens at the file
						// that was just written.
						PopupNotificationsQueue.PushNotificationWithButton("Download file successful", "Open file location", () =>
						{
							WindowsUtils.OpenFileInExplorer(filePath);
						});
					} else {
						PopupNotificationsQueue.PushErrorNotification("Downloading file failed", null);
					}
				} catch (Exception ex) {
					sybelio.Diagnostics.Log.Error(ex, "Error while downloading file");
					PopupNotificationsQueue.PushErrorNotification("Downloading file failed", null);
				}
			}
		}

		#endregion Public Commands
	}
}
