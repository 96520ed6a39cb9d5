/*
 * A view model that lets the user set one status per workflow across several assets in a single
 * edit. The constructor builds one status row per workflow, and Initialize must then be given the
 * items: it asks version control about each item, keeps only those whose content matches a
 * version, and presets a row when all kept assets agree on that workflow's status. SaveCommand
 * collects the rows the user changed, closes the window and writes those statuses to every kept
 * item version. mItemVersionPairs is the shared state that Initialize fills and that the status
 * and update steps read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Model.BusinessObjects;
using Connecter.Composition;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;


namespace Connecter.ViewModels.Workflows
{
	[ExportViewModel("WorkflowsOnMultipleVersionsViewModel")]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	internal class WorkflowsOnMultipleVersionsViewModel : WindowAwareViewModelBase, IInitializableViewModel<IEnumerable<IBaseItem>>
	{
		/// <summary>
		/// One enumeration per workflow in WorkflowsContainer, created in the constructor; the
		/// status rows are built from these in the same order.
		/// </summary>
		private readonly List<WorkflowEnum> mWorkflowEnums = new List<WorkflowEnum>();
		/// <summary>
		/// Assets kept by Initialize, each with the version its content matches; these are the only
		/// items UpdateStatuses writes to.
		/// </summary>
		private readonly List<ItemVersionPair> mItemVersionPairs = new List<ItemVersionPair>();
		private IEnumerable<CurrentWorkflowViewModel> mStatuses = Enumerable.Empty<CurrentWorkflowViewModel>();
		
		internal IMessageDialog MessageDialog { get; private set; }
		internal IWorkflowsContainer WorkflowsContainer { get; private set; }
		internal IVersionControlSystem VersionControlSystem { get; private set; }
		internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }

		private bool mIsLoading;
		public bool IsLoading
		{
			get { return this.mIsLoading; }
			set
			{
				if (this.mIsLoading == value)
					return;
				this.mIsLoading = value;
				this.OnPropertyChanged(nameof(IsLoading));
			}
		}
		
		public IEnumerable<CurrentWorkflowViewModel> Statuses
		{
			get { return this.mStatuses; }
			set
			{
				this.mStatuses = value;
				this.OnPropertyChanged(nameof(Statuses));
			}
		}

		private string mComment;
		public string Comment
		{
			get { return this.mComment; }
			set
			{
				if (string.Equals(this.mComment, value))
					return;
				this.mComment = value;
				this.OnPropertyChanged(nameof(Comment));
			}
		}

		public DelegateCommand SaveCommand { get; set; }
		/// <summary>
		/// The changed statuses are captured before the window closes, and nothing is sent to
		/// version control when no row changed.
		/// </summary>
		private void SaveCommandAction()
		{
			var updatedStatuses = this.GetUpdatedStatuses();
			this.CloseWindow();
			if (updatedStatuses.Any())
			{
				this.UpdateStatuses(updatedStatuses);
			}
		}

		[ImportingConstructor]
		public WorkflowsOnMultipleVersionsViewModel(IMessageDialog messageDialog, IWorkflowsContainer workflowsContainer, IVersionControlSystem versionControlSystem, IPopupNotificationsQueue popupNotificationsQueue)
		{
			this.MessageDialog = messageDialog;
			this.WorkflowsContainer = workflowsContainer;
			this.VersionControlSystem = versionControlSystem;
			this.PopupNotificationsQueue = popupNotificationsQueue;

			this.mWorkflowEnums.AddRange(this.WorkflowsContainer.Select(s => s.CreateEnum()));
			// Each row starts at its workflow's none status until UpdateCurrentStatuses finds a
			// status that all kept assets share.
			this.Statuses = this.mWorkflowEnums.Select(w => this.CreateStatusViewModel(w)).ToArray();
			
			this.SaveCommand = new DelegateCommand(this.SaveCommandAction);
		}

		/// <summary>
		/// Because the method is async void, callers cannot await it, so every exception is caught
		/// here and only closes the window.
		/// </summary>
		public async void Initialize(IEnumerable<IBaseItem> items)
		{
			try
			{
				if (!this.VersionControlSystem.IsEnabled)
				{
					this.MessageDialog.ShowVersionControlNotAvailableMessageAsync();
					this.CloseWindow();
					return;
				}

				this.IsLoading = true;

				foreach (var item in items)
				{
					await this.LoadVersionForAssetAsync(item);
				}

				if (this.mItemVersionPairs.IsEmpty())
				{
					this.MessageDialog.ShowErrorAsync("The assets cannot be processed because they are not versioned or are modified");
					this.CloseWindow();
				}
                
				// Example: with 5 items of which 3 match a version, the warning is shown and the 3
				// kept assets are still processed.
				if (this.mItemVersionPairs.Count != items.Count())
				{
					this.MessageDialog.ShowWarnAsync("Some assets are ignored because they are not versioned or are modified", "OK");
				}

				this.UpdateCurrentStatuses();
			}
			catch (Exception)
			{
				this.CloseWindow();
			}
			finally
			{
				this.IsLoading = false;
			}
		}

		private async Task LoadVersionForAssetAsync(IBaseItem item)
		{
			try
			{
				var result = await this.VersionControlSystem.GetFileContentStatusForItemAsync(item);

				switch (result.Status)
				{
					// Only assets whose content is unchanged from a version are kept with their version; every
					// other status leaves the asset out of the update.
					case FileContentStatus.LatestVersion:
					case FileContentStatus.OlderVersion:
						this.mItemVersionPairs.Add(new ItemVersionPair(item, result.Version));
						break;
					case FileContentStatus.ContentModified:
						// not allowed to change statuses on modified assets
						break;
					case FileContentStatus.MissingContent:
						// not allowed to change statuses on missing assets
						break;
					case FileContentStatus.NotVersioned:
						// not allowed to change statuses on unversioned assets
						break;
					default:
						// other cases unknown
						break;
				}
			}
			catch (Exception ex)
			{
				// A failing item is logged on a background task and left out, so one failing asset
				// does not stop the others from loading.
				Task.Run(() => Log.Error(ex, "Error while loading version for asset"));
			}
		}

		private CurrentWorkflowViewModel CreateStatusViewModel(WorkflowEnum workflowEnum)
		{
			var currentStatus = workflowEnum.NoneStatus;
			return new CurrentWorkflowViewModel(currentStatus);
		}
		
		private void UpdateCurrentStatuses()
		{
			foreach (var groupedStatuses in this.Statuses)
			{
				var statusGroups =
					this.mItemVersionPairs
						.SelectMany(v => v.Version.Statuses)
						.GroupBy(s => s.WorkflowName).ToArray();

				foreach (var statusGroup in statusGroups)
				{
					// Example: with 3 kept assets whose statuses for a workflow are A, A, A, that
					// row is set to A; with A, A, B, or with only two entries, the row keeps its
					// none status.
					if (statusGroup.Count() == this.mItemVersionPairs.Count
					    && statusGroup.Distinct().Count() == 1)
					{
						var statusViewModel = this.Statuses.FirstOrDefault(s => s.WorkflowName == statusGroup.Key);
						if (statusViewModel != null)
						{
							statusViewModel.CurrentStatus.Value = statusGroup.FirstOrDefault().CreateEnumValue();
							// Making NewStatus equal to CurrentStatus means GetUpdatedStatuses
							// skips this row until the user picks a different value.
							statusViewModel.NewStatus.Value = statusViewModel.CurrentStatus.Value;
						}
					}
				}
			}
		}

		private IEnumerable<Status> GetUpdatedStatuses()
		{
			var newStatuses = new List<Status>();

			foreach (var item in this.Statuses)
			{
				if (item.CurrentStatus.Value != item.NewStatus.Value)
				{
					// Maps the chosen enum value back to its Status in WorkflowsContainer, adding
					// one entry for each row whose value changed.
					var workflowStatus = this.WorkflowsContainer.TryGetForEnum(item.NewStatus.Value);
					newStatuses.Add(workflowStatus);
				}
			}

			return newStatuses;
		}

		private async void UpdateStatuses(IEnumerable<Status> statuses)
		{
			try
			{
				Action updateFailedAction = null;
				var failures = new List<Exception>();
				// Items are updated one after another, and each failure is collected instead of
				// ending the loop, so the remaining assets are still updated.
				foreach (var itemVersionPair in this.mItemVersionPairs)
				{
					try
					{
						await this.VersionControlSystem.UpdateStatusesAsync(itemVersionPair.Item, itemVersionPair.Version, statuses, this.Comment);
					}
					catch (Exception e)
					{
						failures.Add(e);
					}
				}

				if (failures.Count > 0)
				{
					if (updateFailedAction == null)
					{
						updateFailedAction = () =>
						{
							foreach (var ex in failures)
							{
								Log.Error(ex, "Error while updating statuses");
							}
						};
					}

					Task.Run(updateFailedAction);
					// Example: with 4 kept pairs, 4 failures give the full-failure message, while
					// 1 failure gives the partial-failure message.
					if (failures.Count == this.mItemVersionPairs.Count)
					{
						this.PopupNotificationsQueue.PushErrorNotification("Changing statuses failed");
					}
					else
					{
						this.PopupNotificationsQueue.PushErrorNotification("Changing statuses of some assets failed");
					}
				}
			}
			catch (Exception ex)
			{
				// This handler covers errors raised outside the per-item calls; it logs in the
				// background and shows a generic error notification.
				Task.Run(() => Log.Error(ex, "Error while updating statuses"));
				this.PopupNotificationsQueue.PushUnexpectedErrorOccured();
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// The rows in the current Statuses set are disposed together with the view model.
			foreach (var status in this.mStatuses)
			{
				status.Dispose();
			}
		}
	}
}
