/*
 * Drives the version-control part of an item's details: a status icon and text, the workflow
 * statuses of the item's current version, and commands for version history, workflows and
 * feedback. ChangeItem stores the item and starts RefreshStatus. RefreshStatus cancels any earlier
 * lookup, shows the section and, for items with versions, asks the version-control system for the
 * file content status under a fresh cancellation token. That result sets the icon and text, and
 * for the latest or an older version it also loads workflow statuses into Statuses. Item and
 * file-description changes reset and restart this refresh, and every service is read through
 * Parent.
 */
namespace Connecter.ViewModels.ItemDetails
{
	using System;
	using System.ComponentModel;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Data;
	using sybelio.Collections;
	using sybelio.Diagnostics;
	using sybelio.Presentation.WPF.Commands;
	using Connecter.Components.Feedback;
	using Model;
	using Model.BusinessObjects;
	using Model.Items;
	using Services;
	using UI.Items;

	internal class ItemMetadataDetailsVersionControlViewModel : BaseViewModel
	{
		#region Fields

		/// <summary>
		/// Current item; null after ResetState, and every command returns early while it is null.
		/// </summary>
		private IBaseItem mItem;
		/// <summary>
		/// Last file content status result; cleared when a lookup starts and left null if that
		/// lookup fails or is cancelled.
		/// </summary>
		private FileContentStatusResult mFileContentStatusResult;
		/// <summary>
		/// Token source of the lookup in progress; replaced on each RefreshStatus and cancelled,
		/// disposed and nulled by CancelCurrentOperation.
		/// </summary>
		private CancellationTokenSource mCancellationTokenSource;

		private bool mIsVisible;

		private bool mShowVersionControlStatus;

		private ItemVersionStatusIconVisualInfo mVersionStatusVisualInfo;
		private string mVersionControlStatusText;

		/// <summary>
		/// Status view models shown for the current version; ClearStatuses disposes each before
		/// removing it.
		/// </summary>
		private readonly ObservableCollectionEx<ItemMetadataDetailsVersionStatusViewModel> mStatuses
			= new ObservableCollectionEx<ItemMetadataDetailsVersionStatusViewModel>();

		private readonly ListCollectionView mStatusesCollectionView;

		#endregion

		#region Properties

		internal ItemMetadataDetailsViewModel Parent { get; private set; }

		private IMessageDialog MessageDialog
		{
			get { return Parent.MessageDialog; }
		}

		private IWorkflowsContainer WorkflowsContainer
		{
			get { return Parent.WorkflowsContainer; }
		}

		private Connecter.Components.Feedback.IFeedbackToolsSuite FeedbackToolsSuite
		{
			get { return Parent.FeedbackToolsSuite; }
		}

		private IVersionControlSystem VersionControlSystem
		{
			get { return Parent.VersionControlSystem; }
		}

		private IVersionWorkflowsPresenterService VersionWorkflowsPresenterService
		{
			get { return Parent.VersionWorkflowsPresenterService; }
		}

		private IVersionHistoryPresenterService VersionHistoryPresenterService
		{
			get { return Parent.VersionHistoryPresenterService; }
		}

		private IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService
		{
			get { return Parent.AddNewVersionDialogPresenterService; }
		}

		public bool IsVisible
		{
			get { return mIsVisible; }
			protected set
			{
				if (mIsVisible == value)
				{
					return;
				}

				mIsVisible = value;
				OnPropertyChanged(nameof(IsVisible));
			}
		}

		public bool ShowVersionControlStatus
		{
			get { return mShowVersionControlStatus; }
			set
			{
				if (mShowVersionControlStatus == value)
				{
					return;
				}

				mShowVersionControlStatus = value;
				OnPropertyChanged(nameof(ShowVersionControlStatus));
			}
		}

		public ItemVersionStatusIconVisualInfo VersionStatusVisualInfo
		{
			get { return mVersionStatusVisualInfo; }
			set
			{

				// Unlike the other setters, this raises PropertyChanged on every assignment, even
				// when the value is unchanged.
				mVersionStatusVisualInfo = value;
				OnPropertyChanged(nameof(VersionStatusVisualInfo));
			}
		}

		public string VersionControlStatusText
		{
			get { return mVersionControlStatusText; }
			set
			{
				if (string.Equals(mVersionControlStatusText, value))
				{
					return;
				}

				mVersionControlStatusText = value;
				OnPropertyChanged(nameof(VersionControlStatusText));
			}
		}

		public ICollectionView Statuses
		{
			get { return mStatusesCollectionView; }
		}

		#endregion

		#region Commands

		public DelegateCommand WorkflowsCommand { get; private set; }

		/// <summary>
		/// Checks run in this order: no item, version control disabled, then versioned or not. A
		/// versioned item uses the cached status result; an item without versions opens the
		/// add-new-version dialog instead.
		/// </summary>
		private void WorkflowsCommandAction()
		{
			try
			{
				if (mItem == null)
				{
					return;
				}

				if (!VersionControlSystem.IsEnabled)
				{
					ShowWorkflowsNotAvailableNotification();
					return;
				}

				if (mItem.HasVersions())
				{
					// The status has not arrived yet, or the lookup failed, so the click is
					// ignored.
					if (mFileContentStatusResult == null)
					{
						return;
					}

					switch (mFileContentStatusResult.Status)
					{
						case FileContentStatus.NotVersioned:
							// The returned task is not awaited, so the catch below sees only
							// exceptions thrown by the call itself, not later failures of the
							// dialog.
							MessageDialog.ShowWarnAsync("The asset is not versioned", "OK");
							break;

						case FileContentStatus.LatestVersion:
						case FileContentStatus.OlderVersion:
							VersionWorkflowsPresenterService.ShowAsync(mItem, mFileContentStatusResult.Version);
							break;

						case FileContentStatus.ContentModified:
							MessageDialog.ShowWarnAsync("The content of the asset is not versioned", "OK");
							break;

						case FileContentStatus.MissingContent:
							MessageDialog.ShowWarnAsync("The content of the asset is missing", "OK");
							break;
					}
				}
				else
				{
					AddNewVersionDialogPresenterService.ShowForAddNewVersionAsync(mItem, AddNewVersionDialogNavigationOptions.None);
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while executing version control command");
			}
		}

		public DelegateCommand FeedbackCommand { get; private set; }

		/// <summary>
		/// Opens feedback for the current item only when the feedback suite reports itself
		/// available; otherwise it shows a notification.
		/// </summary>
		private void FeedbackCommandAction()
		{
			try
			{
				if (mItem == null)
				{
					return;
				}

				if (!FeedbackToolsSuite.IsAvailable)
				{
					ShowFeedbackNotAvailableNotification();
					return;
				}

				FeedbackToolsSuite.OpenFeedbackAsync(mItem);
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while executing version control command");
			}
		}

		public DelegateCommand VesionControlCommand { get; private set; }

		private void VesionControlCommandAction()
		{
			try
			{
				if (mItem == null)
				{
					return;
				}

				// Workspace support is checked before the system status. An unsupported workspace
				// gets its own notification even when the status would be NoPermissions.
				if (!VersionControlSystem.IsSupportedForCurrentWorkspace)
				{
					ShowVersionControlNotAvailableForWorkspaceNotification();
					return;
				}

				switch (VersionControlSystem.Status)
				{
					case VersionControlSystemStatus.Available:
						// With version control available, a versioned item opens its history, and
						// an item without versions opens the add-new-version dialog.
						if (mItem.HasVersions())
						{
							VersionHistoryPresenterService.ShowAsync(mItem);
						}
						else
						{
							AddNewVersionDialogPresenterService.ShowForAddNewVersionAsync(mItem, AddNewVersionDialogNavigationOptions.None);
						}
						break;

					case VersionControlSystemStatus.NotAvailable:
						MessageDialog.ShowInfoWithGotItButtonAsync("Version Control is not activated for this workspace", "Got it");
						break;

					case VersionControlSystemStatus.NoPermissions:
						MessageDialog.ShowInsufficientPermissionsAync();
						break;
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error while executing version control command");
			}
		}

		#endregion  

		#region Constructors

		public ItemMetadataDetailsVersionControlViewModel(ItemMetadataDetailsViewModel parent)
		{
			// Parent is set first because every service property reads through it.
			Parent = parent;

			mStatusesCollectionView = new ListCollectionView(mStatuses);

			FeedbackCommand = new DelegateCommand(FeedbackCommandAction);
			WorkflowsCommand = new DelegateCommand(WorkflowsCommandAction);
			VesionControlCommand = new DelegateCommand(VesionControlCommandAction);
		}

		#endregion  

		#region Methods

		/// <summary>
		/// Returns the section to its empty state: no item, no cached result, hidden, the lookup
		/// cancelled and the statuses disposed.
		/// </summary>
		public void ResetState()
		{
			mItem = null;
			mFileContentStatusResult = null;

			IsVisible = false;

			ResetVersionControlStatus();
		}

		public void ChangeItem(IBaseItem item)
		{
			mItem = item;

			RefreshStatus();
		}

		private void ResetVersionControlStatus()
		{
			ShowVersionControlStatus = false;

			CancelCurrentOperation();

			ClearStatuses();
		}

		private void CancelCurrentOperation()
		{
			if (mCancellationTokenSource != null)
			{
				// Cancelling before disposing lets operations holding the token observe
				// cancellation. Nulling the field makes a repeated call do nothing.
				mCancellationTokenSource.Cancel();
				mCancellationTokenSource.Dispose();
				mCancellationTokenSource = null;
			}
		}

		private void ClearStatuses()
		{
			foreach (var status in mStatuses)
			{
				status.Dispose();
			}

			mStatuses.Clear();
		}

		/// <summary>
		/// Async void, so ChangeItem returns before the lookup finishes. Each call cancels the
		/// previous lookup's token so an earlier lookup still running is told to stop.
		/// </summary>
		private async void RefreshStatus()
		{
			CancelCurrentOperation();

			if (mItem == null)
			{
				IsVisible = false;
				return;
			}

			IsVisible = true;

			mCancellationTokenSource = new CancellationTokenSource();
			var cancellation = mCancellationTokenSource.Token;

			// Items without versions get no lookup, so the status line is not turned on here.
			if (mItem.HasVersions())
			{
				// Nothing follows this await. The property updates inside RefreshVersionInfo come
				// after its own await, which has no ConfigureAwait and so resumes on the captured
				// context.
				await RefreshVersionInfo(cancellation).ConfigureAwait(false);
			}
		}

		private async Task RefreshVersionInfo(CancellationToken cancellation)
		{
			try
			{
				// Cleared first so the commands ignore the previous result while this lookup runs
				// and after it fails.
				mFileContentStatusResult = null;

				var statusResult = await VersionControlSystem.GetFileContentStatusForItemAsync(mItem, cancellation);
				mFileContentStatusResult = statusResult;

				VersionStatusVisualInfo = ItemVersionControlVisualAppearanceService.GetStatusIconVisualInfo(statusResult.Status);

				switch (statusResult.Status)
				{
					case FileContentStatus.NotVersioned:
						VersionControlStatusText = "Not versioned";
						break;

					case FileContentStatus.LatestVersion:
						// For version number 3 this reads "Asset version: 3 (latest)"; the
						// older-version case below gives "Asset version: 3".
						VersionControlStatusText = string.Format("Asset version: {0} (latest)", statusResult.Version.VersionNumber);
						// RefreshWorkflows is async void and not awaited. Statuses fill in later
						// under the same token, after the status line is already shown.
						RefreshWorkflows(statusResult.Version, cancellation);
						break;

					case FileContentStatus.OlderVersion:
						VersionControlStatusText = string.Format("Asset version: {0}", statusResult.Version.VersionNumber);
						RefreshWorkflows(statusResult.Version, cancellation);
						break;

					case FileContentStatus.ContentModified:
						VersionControlStatusText = "Content modified";
						break;

					case FileContentStatus.MissingContent:
						VersionControlStatusText = "Missing content";
						break;
				}

				// Reached only when the lookup succeeds, so a cancelled or failed lookup does not
				// turn the status line on.
				ShowVersionControlStatus = true;
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				// Exceptions are caught and logged on a pool thread rather than rethrown, so
				// nothing escapes to the async void RefreshStatus.
				Task.Run(() => { Log.Error(ex, "Error while checking version control status"); });
			}
		}

		private async void RefreshWorkflows(IVersionDetails version, CancellationToken cancellation)
		{
			try
			{
				// Every status of every returned container becomes one view model, in the order
				// returned.
				var workflowStatusContainers = await WorkflowsContainer.GetWorkflowsForStatusesAsync(version.Statuses, cancellation);

				foreach (var workflowStatusContainer in workflowStatusContainers)
				{
					foreach (var status in workflowStatusContainer.Statuses)
					{
						mStatuses.Add(new ItemMetadataDetailsVersionStatusViewModel(this, status));
					}
				}
			}
			catch (OperationCanceledException) { }
			catch (Exception ex)
			{
				Task.Run(() => { Log.Error(ex, "Error while refreshing workflows "); });
			}
		}

		private void ShowFeedbackNotAvailableNotification()
		{
			MessageDialog.ShowFeedbackNotAvailableNotificationAsync();
		}

		private void ShowWorkflowsNotAvailableNotification()
		{
			MessageDialog.ShowWorkflowsNotAvailableNotificationAsync();
		}

		private void ShowVersionControlNotAvailableForWorkspaceNotification()
		{
			MessageDialog.ShowVersionControlNotAvailableMessageAsync();
		}

		
		internal void OnItemPropertyChanged(PropertyChangedEventArgs e)
		{
			// Only version-related changes matter here. Resetting first disposes old statuses and
			// hides the line before the new lookup starts.
			if (e.PropertyName == nameof(IBaseItem.Versions) || e.PropertyName == "VersionStatuses")
			{
				ResetVersionControlStatus();
				RefreshStatus();
			}
		}

		internal void OnFileDescriptionPropertyChanged(PropertyChangedEventArgs e)
		{
			// Any file-description change, whatever the property, triggers a full reset and
			// refresh.
			ResetVersionControlStatus();
			RefreshStatus();
		}

		#endregion  
	}
}
