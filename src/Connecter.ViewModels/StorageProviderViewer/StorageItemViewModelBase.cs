/*
 * Shared view model for files and folders in the storage provider viewer. It keeps the parent
 * viewer view model and reaches the message dialog, notification queue and folders service through
 * it. The constructor builds the display texts once: creation time for every item, size as well
 * for files, and a red "in Bin" status for binned items. The delete and copy-path commands live
 * here, so both derived view models offer them.
 */
using Connecter.IO;
using Connecter.Services;
using System;
using System.Windows;
using System.Windows.Media;
using Connecter.Components.StorageProviderViewer;

namespace Connecter.ViewModels.StorageProviderViewer
{
	internal class StorageItemViewModelBase : BaseViewModel, IContainName
	{
		protected readonly StorageProviderViewerViewModel mParent;
		/// <summary>
		/// White is the default status color; only binned items are switched to red in the
		/// constructor.
		/// </summary>
		Color mStatusColor = Colors.White;
		string mStatusText;
		string mCreatedAtText;

		// --------------------------------------------------------------------
		#region Public Properties
		// --------------------------------------------------------------------

		internal StorageItem StorageItem {
			get;
			private set;
		}

		internal IMessageDialog MessageDialog {
			get { return mParent.MessageDialog; }
		}

		internal IPopupNotificationsQueue PopupNotificationsQueue {
			get { return mParent.PopupNotificationsQueue; }
		}

		internal IStorageProviderFoldersService StorageProviderFoldersService {
			get { return mParent.StorageProviderFoldersService; }
		}

		public string Name {
			// Name is taken from the item's path, the same path the copy-path command puts on the
			// clipboard.
			get { return StorageItem.Path.Name; }
		}

		public string StatusText {
			get { return mStatusText; }
			set
			{
				// Equal values return early, so assigning the current value raises no
				// PropertyChanged; StatusColor and CreatedAtText follow the same rule.
				if (String.Equals(mStatusText, value)) return;
				mStatusText = value;
				OnPropertyChanged("StatusText");
			}
		}

		public Color StatusColor {
			get { return mStatusColor; }
			set
			{
				if (mStatusColor == value) return;
				mStatusColor = value;
				OnPropertyChanged("StatusColor");
			}
		}

		public string CreatedAtText {
			get { return mCreatedAtText; }
			set
			{
				if (String.Equals(mCreatedAtText, value)) return;
				mCreatedAtText = value;
				OnPropertyChanged("CreatedAtText");
			}
		}

		#endregion Public Properties

		// --------------------------------------------------------------------
		#region Constructor
		// --------------------------------------------------------------------

		public StorageItemViewModelBase(StorageProviderViewerViewModel parent, StorageItem storageItem)
		{
			mParent = parent;
			StorageItem = storageItem;
			// Files get creation time plus formatted size, as "Created: <time>, Size: <size>";
			// folders get only "Created: <time>".
			if (storageItem is StorageFile)
			{
				var fileSize = ((StorageFile)storageItem).Size;
				// Backing fields are set directly here, so construction raises no change
				// notifications.
				mCreatedAtText = String.Format("Created: {0}, Size: {1}",
					storageItem.CreatedAt.ToConnecterDateAndTimeWithSeconds(),
					FileAttributesFormatter.FormatFileSize(fileSize));
			}
			else
				mCreatedAtText = String.Format("Created: {0}", storageItem.CreatedAt.ToConnecterDateAndTimeWithSeconds());

			// Items that are not in the bin keep a null status text and a white color.
			if (storageItem.IsInBin)
			{
				mStatusText = "in Bin";
				mStatusColor = Colors.Red;
			}

			//Commands
			DeleteCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(DeleteCommandAction);
			CopyPathCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(CopyPathCommandAction);

		}

		#endregion Constructor

		// --------------------------------------------------------------------
		#region Public Commands
		// --------------------------------------------------------------------

		public sybelio.Presentation.WPF.Commands.DelegateCommand DeleteCommand { get; private set; }

		/// <summary>
		/// Nothing happens unless the user answers Yes. Then the item is deleted through the
		/// folders service, and start, finish or failure is shown as a notification; failures are
		/// also logged.
		/// </summary>
		async void DeleteCommandAction()
		{
			var confirmationUserInput = await MessageDialog.ShowQuestionWithWarningAsync("Delete?", "Yes", "No");
			if (confirmationUserInput != MessageDialogResult.Yes)
				return;
			PopupNotificationsQueue.PushNotification("Deleting started");
			try
			{
				await StorageProviderFoldersService.DeleteItemAsync(StorageItem);
				PopupNotificationsQueue.PushNotification("Deleting finished");
			}
			catch (Exception ex)
			{
				sybelio.Diagnostics.Log.Error(ex, "Error while deleting storage item");
				PopupNotificationsQueue.PushErrorNotification (
					"Deleting failed", null);
			}
		}

		//CopyPath
		public sybelio.Presentation.WPF.Commands.DelegateCommand CopyPathCommand { get; private set; }

		private void CopyPathCommandAction()
		{
			// Copies the string form of the item's full path.
			ClipboardService.CopyStringToClipboard(StorageItem.Path.ToString());
		}

		#endregion Public Commands
	}
}
