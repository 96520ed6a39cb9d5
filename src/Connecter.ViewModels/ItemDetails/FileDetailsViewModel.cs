/*
 * A details panel for one file item that shows its name, folder path, whether it exists on disk,
 * and a list of formatted properties (type, created, modified, size). ShowItemProperties cancels
 * any earlier file description update. It then rebuilds the list from the data already held and
 * starts a new update with a fresh token. Later changes to the item's path or missing flag, or to
 * its file description, rebuild the list again. Every path command first closes the path
 * drop-down, then copies the path, opens the file, asks for the folder to be shown, or selects the
 * repository that holds it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels.ItemDetails
{
	internal class FileDetailsViewModel : ItemDetailsViewModelBase
	{
		private readonly IItemsManager mItemsManager;
		private readonly IItemTypeSystem mItemTypeSystem;
		private readonly IMessageMediator mMessageMediator;
		private readonly IRepositoriesManager mRepositoriesManager;
		private readonly ICurrentStateService mCurrentStateService;
		private readonly IPopupNotificationsQueue mPopupNotificationsQueue;

		/// <summary>
		/// Holds the token source for the latest UpdateFileDescriptionAsync call, so that showing
		/// another item can cancel the earlier update. CancelActions cancels it, disposes it and
		/// sets it to null.
		/// </summary>
		private CancellationTokenSource mCancellationTokenSource;

		private string mFileName;
		private bool mIsPresentInFS;
		private string mDirectoryFullPath;

		/// <summary>
		/// Backs the bound path drop-down, and every path command sets it to false before acting.
		/// </summary>
		private bool mIsDirectoryFullPathDropDownOpen;

		private readonly DelegateCommand mCopyToClipboardCommand;
		private readonly DelegateCommand mOpenInExplorerCommand;
		private readonly DelegateCommand mOpenContainingFolderCommand;

		public string FileName
		{
			get { return mFileName; }
			private set
			{
				if (String.Equals(mFileName, value))
				{
					return;
				}
				mFileName = value;
				OnPropertyChanged(nameof(FileName));
			}
		}

		public bool IsPresentInFS
		{
			get { return mIsPresentInFS; }
			set
			{
				if (Equals(mIsPresentInFS, value))
				{
					return;
				}
				mIsPresentInFS = value;
				OnPropertyChanged(nameof(IsPresentInFS));
			}
		}

		public string DirectoryFullPath
		{
			get { return mDirectoryFullPath; }
			private set
			{
				if (String.Equals(mDirectoryFullPath, value))
				{
					return;
				}
				mDirectoryFullPath = value;
				OnPropertyChanged(nameof(DirectoryFullPath));
			}
		}

		public bool IsDirectoryFullPathDropDownOpen
		{
			get { return mIsDirectoryFullPathDropDownOpen; }
			set
			{
				if (mIsDirectoryFullPathDropDownOpen == value)
				{
					return;
				}
				mIsDirectoryFullPathDropDownOpen = value;
				OnPropertyChanged(nameof(IsDirectoryFullPathDropDownOpen));
			}
		}

		public ICommand CopyToClipboardCommand =>
			mCopyToClipboardCommand;

		private void CopyToClipboardAction()
		{
			// Sets the drop-down to false first, so it closes even when the path is empty and
			// nothing is copied.
			IsDirectoryFullPathDropDownOpen = false;
			if (DirectoryFullPath.IsNotNullOrEmpty())
			{
				ClipboardService.SetDataObject(DirectoryFullPath);
			}
		}

		public ICommand OpenInExplorerCommand =>
			mOpenInExplorerCommand;

		private void OpenInExplorerAction()
		{
			IsDirectoryFullPathDropDownOpen = false;
			// Needs both the folder and the file name, because WindowsUtils.OpenFileInExplorer
			// takes them as separate arguments.
			if (!String.IsNullOrEmpty(DirectoryFullPath) && !string.IsNullOrEmpty(FileName))
			{
				WindowsUtils.OpenFileInExplorer(DirectoryFullPath, FileName);
			}
		}

		public ICommand OpenContainingFolderCommand =>
			mOpenContainingFolderCommand;

		private void OpenContainingFolderAction()
		{
			IsDirectoryFullPathDropDownOpen = false;
			if (DirectoryFullPath.IsNotNullOrEmpty())
			{
				// Sends the navigation request through the mediator instead of acting here, so
				// whichever receiver handles ExpandAndSelectFolderMessage does the expanding.
				mMessageMediator.SendMessage(new ExpandAndSelectFolderMessage(DirectoryFullPath, true));
			}
		}

		public DelegateCommand SelectItemDirectoryCommand { get; private set; }

		/// <summary>
		/// Runs as async void, so the command gets no task back. It first asks whether any
		/// repository contains the item's folder, then fetches that repository and makes it the
		/// selected one. A folder outside every repository produces an error popup instead.
		/// </summary>
		private async void SelectItemDirectoryCommandAction()
		{
			try
			{
				if (Item != null)
				{
					var directoryPath = Item.DirectoryPath;
					var containsPath = await mRepositoriesManager.ContainsPathAsync(directoryPath);
					if (containsPath)
					{
						var repository = await mRepositoriesManager.GetRepositoryAsync(directoryPath);
						mCurrentStateService.SelectedRepository = repository;
					}
					else
					{
						mPopupNotificationsQueue.PushErrorNotification("This folder is not contained in Connecter");
					}
				}
			}
			catch (Exception ex)
			{
				// We are swallowing this exception because an uncaught exception inside an async void method will crash the app.
				Task.Run(() => Log.Error(ex, "Error whle selecting folder"));
			}
		}

		public FileDetailsViewModel(
			IDispatcherService dispatcherService,
			IMessageMediator messageMediator,
			IItemTypeSystem itemTypeSystem,
			IItemsManager itemsManager,
			IRepositoriesManager repositoriesManager,
			ICurrentStateService currentStateService,
			IPopupNotificationsQueue popupNotificationsQueue
		) : base("FILE PROPERTIES", dispatcherService)
		{
			mMessageMediator = messageMediator;
			mItemTypeSystem = itemTypeSystem;
			mItemsManager = itemsManager;
			mRepositoriesManager = repositoriesManager;
			mCurrentStateService = currentStateService;
			mPopupNotificationsQueue = popupNotificationsQueue;

			mCopyToClipboardCommand = new DelegateCommand(CopyToClipboardAction);
			mOpenInExplorerCommand = new DelegateCommand(OpenInExplorerAction);
			mOpenContainingFolderCommand = new DelegateCommand(OpenContainingFolderAction);
			SelectItemDirectoryCommand = new DelegateCommand(SelectItemDirectoryCommandAction);
		}

		/// <summary>
		/// Sets IsPresentInFS to true, so an empty panel does not show the missing-file state.
		/// </summary>
		protected override void ResetState()
		{
			IsPresentInFS = true;
			FileName = String.Empty;
			DirectoryFullPath = String.Empty;
			mProperties.Clear();
		}

		protected override bool CanShowItemProperties(IBaseItem item)
		{
			return true;
		}

		protected override void ShowItemProperties()
		{
			// Cancels first, so that an update still running for the previous item cannot keep
			// going under a token nobody tracks.
			CancelActions();

			mCancellationTokenSource = new CancellationTokenSource();

			// Call RefreshItemProperties from here too because we may already have the needed data.
			RefreshItemProperties();

			// The returned task is not awaited, so ShowItemProperties returns at once while the
			// update runs.
			mItemsManager.UpdateFileDescriptionAsync(Item, mCancellationTokenSource.Token);
		}

		private void CancelActions()
		{
			// The null check covers the first show, when no source exists yet.
			if (mCancellationTokenSource != null)
			{
				mCancellationTokenSource.Cancel();
				mCancellationTokenSource.Dispose();
				mCancellationTokenSource = null;
			}
		}

		private void RefreshItemProperties()
		{
			// Clears the list first, because it is rebuilt from scratch on every call and would
			// otherwise collect duplicate entries. When Item is null, only the list is cleared,
			// and the name, path and flag keep their previous values.
			mProperties.Clear();

			if (Item == null)
			{
				return;
			}

			FileName = Item.FileName.Value;
			DirectoryFullPath = Item.DirectoryPath.FullPath;
			// Inverts the item's missing flag, so a file missing on disk gives false here.
			IsPresentInFS = !Item.IsFileMissingInFS;

			// Always adds four entries in a fixed order, and each one reads the current
			// FileDescription, so any value that has not been updated yet is shown as it is now.
			mProperties.Add($"Type: {GetItemTypeAsString(Item)}");
			mProperties.Add($"Created: {DateTimeFormatter.Format(Item.FileDescription.CreationTime)}");
			mProperties.Add($"Modified: {DateTimeFormatter.Format(Item.FileDescription.LastWriteTime)}");
			mProperties.Add($"Size: {FileAttributesFormatter.FormatFileSize(Item.FileDescription.Size)}");
		}

		private string GetItemTypeAsString(IBaseItem item)
		{
			return mItemTypeSystem.GetItemType(item).DisplayName;
		}

		protected override void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnItemPropertyChanged(sender, e);

			// After the base handling, only changes to the path or the missing flag rebuild the
			// list, and every other property name is ignored.
			if (e.PropertyName == nameof(Item.FilePath) || e.PropertyName == nameof(Item.IsFileMissingInFS))
			{
				RefreshItemProperties();
			}
		}

		protected override void OnFileDescriptionPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			base.OnFileDescriptionPropertyChanged(sender, e);
			
			// Every description change rebuilds the whole list. For example, if Size and
			// LastWriteTime are reported as two separate events, the list is cleared and refilled
			// twice.
			RefreshItemProperties();
		}
	}
}
