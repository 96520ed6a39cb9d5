/*
 * Presents one queued action as a grid row, copying the action's status, timing, cancel
 * availability and activity log into properties that raise change notifications. The constructor
 * subscribes to the action's StatusChanged and ActivityChanged events and runs Refresh once. Later
 * events go through the parent's dispatcher service, which then runs Refresh or RefreshActivity.
 * While the status is Running, a one-second DispatcherTimer recomputes the elapsed time. OnDispose
 * stops the timer and detaches the event handlers.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Connecter.Services;
using Connecter.UI;
using sybelio;
using sybelio.Diagnostics;

namespace Connecter.ViewModels
{
	internal partial class ActionInQueueViewModel<TAction> : ActionInQueueViewModel, IContainCreatedAt where TAction : IActionWithExecutionStatusBase
	{
		public ActionInQueueViewModel(ActionsQueueViewModel parent, TAction action)
		{
			mParent = parent;
			Action = action;
			// Set through the field, so no change notification is raised; Refresh below replaces
			// it with the action's own answer.
			mCanCancelAction = true;
			CancelActionCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(CancelCommandAction);
			OpenActivityHistoryCommand = new sybelio.Presentation.WPF.Commands.DelegateCommand(OpenActivityHistoryCommandAction);

			Action.StatusChanged += OnActionStatusChangedEventHandler;
			Action.ActivityChanged += OnActionActivityChangedEventHandler;

			Refresh();
		}

		internal TAction Action { get; private set; }

		public string StatusIconID
		{
			get { return mStatusIconID; }
			set
			{
				if (StringUtil.Equals(mStatusIconID, value))
					return;

				mStatusIconID = value;
				OnPropertyChanged("StatusIconID");
			}
		}

		public string DateText
		{
			get { return mDateText; }
			private set
			{
				if (StringUtil.Equals(mDateText, value))
					return;

				mDateText = value;
				OnPropertyChanged("DateText");
			}
		}

		public TimeSpan ElapsedTime
		{
			get { return mElapsedTime; }
			set
			{
				if (mElapsedTime == value)
					return;

				mElapsedTime = value;
				OnPropertyChanged("ElapsedTime");
				OnElapsedTimeChanged();
			}
		}

		private void OnElapsedTimeChanged()
		{
			// A zero span, which RefreshElapsedTime sets for NotRunning and Cancelled, shows as "N
			// / A"; any other span is formatted by DateTimeFormatter.Format.
			ElapsedTimeText = (ElapsedTime == TimeSpan.Zero) ? "N / A" : Connecter.DateTimeFormatter.Format(ElapsedTime);
		}

		public string ElapsedTimeText
		{
			get { return mElapsedTimeText; }
			private set
			{
				if (StringUtil.Equals(mElapsedTimeText, value))
					return;

				mElapsedTimeText = value;
				OnPropertyChanged("ElapsedTimeText");
			}
		}

		public string ActivityLogText
		{
			get { return mActivityLogText; }
			set
			{
				if (StringUtil.Equals(mActivityLogText, value))
					return;

				mActivityLogText = value;
				OnPropertyChanged("ActivityLogText");
			}
		}

		public string Description
		{
			get { return Action.Description; }
		}

		public bool IsActionRunning
		{
			get { return mIsActionRunning; }
			set
			{
				if (mIsActionRunning == value)
					return;

				mIsActionRunning = value;
				OnPropertyChanged("IsActionRunning");
				OnIsActionRunningChanged();
			}
		}

		private void OnIsActionRunningChanged()
		{
			// While Running, the timer re-reads the elapsed time each second; any other state
			// stops it, so a finished duration stays fixed.
			if (IsActionRunning)
				StartTimer();
			else
				StopTimer();
		}

		public bool CanCancelAction
		{
			get { return mCanCancelAction; }
			private set
			{
				if (mCanCancelAction == value)
					return;

				mCanCancelAction = value;
				OnPropertyChanged("CanCancelAction");
			}
		}

		public string ActivityMessage
		{
			get { return mActivityMessage; }
			set
			{
				if (StringUtil.Equals(mActivityMessage, value))
					return;

				mActivityMessage = value;
				OnPropertyChanged("ActivityMessage");
			}
		}

		public string StatusMessage
		{
			get { return mStatusMessage; }
			set
			{
				if (StringUtil.Equals(mStatusMessage, value))
					return;

				mStatusMessage = value;
				OnPropertyChanged("StatusMessage");
			}
		}

		public sybelio.Presentation.WPF.Commands.DelegateCommand CancelActionCommand { get; private set; }

		private void CancelCommandAction()
		{
			CancelActionASync();
		}

		public sybelio.Presentation.WPF.Commands.DelegateCommand OpenActivityHistoryCommand { get; private set; }

		public void OpenActivityHistoryCommandAction()
		{
			var action = Action;
			// Opens at most one dialog per row: nothing happens when the history is empty or the
			// previous dialog is still open.
			if (action.ActivityHistory.Any() && (mActivityHistoryDialog == null || mActivityHistoryDialog.IsClosed))
			{
				mActivityHistoryDialog = mParent.ActivityHistoryPresenterService.Show((IconID)"VersionControlSyncQueueIconGeometry", Description, Action.ActivityHistory);
				mActivityHistoryDialog.Closed += OnActivityHistoryDialogClosedEventHandler;
			}
		}

		internal async Task CancelActionASync()
		{
			// Refresh after cancelling shows the new status and cancel availability; failures are
			// only logged because the command does not await this task.
			try
			{
				await Action.TryCancelAsync();
				Refresh();
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while trying to cancel the action");
			}
		}

		protected override void OnIsSelectedChanged()
		{
			base.OnIsSelectedChanged();
			// Lets the parent queue react to this row's selection; the ActionsQueueViewModel
			// version does nothing.
			mParent.HandleIsSelectedChanged(this);
		}

		protected virtual void Refresh()
		{
			// RefreshCanCancelAction is async void, so if CanBeCancelledAsync does not finish at
			// once, the later steps run first and RefreshStatusMessage sees the previous
			// CanCancelAction.
			RefreshCanCancelAction();
			RefreshDateText();
			RefreshElapsedTime();
			RefreshStatus();
			RefreshActivity();
		}

		private void RefreshElapsedTime()
		{
			// Statuses not listed in this switch leave ElapsedTime unchanged.
			switch (Action.Status)
			{
				case ActionExecutionStatus.NotRunning:
				case ActionExecutionStatus.Cancelled:
					ElapsedTime = TimeSpan.Zero;
					break;
				case ActionExecutionStatus.Running:
					// The span grows with the clock: started 10:00:00 and now 10:00:05 gives 5
					// seconds, and the timer repeats this every second.
					ElapsedTime = DateTime.Now - Action.StartedAt;
					break;
				case ActionExecutionStatus.Successful:
				case ActionExecutionStatus.Failed:
					ElapsedTime = Action.FinishedAt - Action.StartedAt;
					break;
			}
		}

		private async void RefreshCanCancelAction()
		{
			try
			{
				CanCancelAction = await Action.CanBeCancelledAsync();
			}
			catch (Exception e)
			{
				Log.Error(e, "Error while checking can ge canceled");
			}
		}

		private void RefreshStatus()
		{
			IsActionRunning = (Action.Status == ActionExecutionStatus.Running);
			RefreshStatusIcon();
			RefreshStatusMessage();
		}

		private void RefreshStatusIcon()
		{
			var action = Action;
			switch (action.Status)
			{
				// Cancelled and Failed share the warning icon; NotRunning and Running fall to
				// default and show no icon.
				case ActionExecutionStatus.Cancelled:
				StatusIconID = "MessageDialogWarningIconGeometry";
				break;
				case ActionExecutionStatus.Successful:
				StatusIconID = "CheckmarkIconGeometry";
					break;
				case ActionExecutionStatus.Failed:
				StatusIconID = "MessageDialogWarningIconGeometry";
					break;
				default:
				StatusIconID = null;
					break;
			}
		}

		private void RefreshStatusMessage()
		{
			StatusMessage = Action.StatusMessage;
			// When the action gives no message but can be cancelled, the cell shows a cancel
			// prompt instead.
			if (CanCancelAction && StringUtil.IsNullOrEmpty(StatusMessage))
				StatusMessage = "Cancel operation";
		}

		private void RefreshActivity()
		{
			ActivityMessage = Action.ActivityMessage;
			// Only the entry count is shown; for example, three history entries give "3".
			ActivityLogText = Action.ActivityHistory.Count.ToString();

			if (mActivityHistoryDialog != null && mActivityHistoryDialog.IsOpened)
				mActivityHistoryDialog.Refresh(Action.ActivityHistory);
		}

		private void StartTimer()
		{
			StopTimer();
			mTimer = new System.Windows.Threading.DispatcherTimer();
			mTimer.Interval = TimeSpan.FromSeconds(1);
			mTimer.Tick += OnTimerTickEventHandler;
			mTimer.Start();
		}

		private void StopTimer()
		{
			if (mTimer == null)
				return;

			mTimer.Tick -= OnTimerTickEventHandler;
			mTimer.Stop();
			mTimer = null;
		}

		private void OnTimerTickEventHandler(object sender, EventArgs e)
		{
			RefreshElapsedTime();
		}

		private void OnActionStatusChangedEventHandler(object sender, EventArgs e)
		{
			mParent.DispatcherService.OnApplicationIdle(() => {
																Refresh();
																// Refresh already sets IsActionRunning from the
																// status, and this also stops the timer once the
																// action reports it has finished executing.
																if (Action.HasFinishedExecution())
																	StopTimer();
															}
			);
		}

		private void OnActionActivityChangedEventHandler(object sender, EventArgs e)
		{
			mParent.DispatcherService.OnApplicationIdle(() => RefreshActivity());		
		}

		private void OnActivityHistoryDialogClosedEventHandler(object sender, EventArgs e)
		{
			var dialog = (IActivityHistoryDialog)sender;
			dialog.Closed -= OnActivityHistoryDialogClosedEventHandler;

			// Clears the field only if it still points to the closing dialog, so closing an older
			// dialog cannot drop a newer one.
			if (ReferenceEquals(dialog, mActivityHistoryDialog))
				mActivityHistoryDialog = null;
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			StopTimer();
			// Detaching here keeps the action from refreshing this row after disposal.
			Action.StatusChanged -= OnActionStatusChangedEventHandler;
			Action.ActivityChanged -= OnActionActivityChangedEventHandler;
		}

		/// <summary>
		/// Starts as "N / A" because the initial zero ElapsedTime never passes through the setter,
		/// so OnElapsedTimeChanged would not set this text.
		/// </summary>
		private string mElapsedTimeText = "N / A";
		private readonly ActionsQueueViewModel mParent;
		private IActivityHistoryDialog mActivityHistoryDialog;
		private System.Windows.Threading.DispatcherTimer mTimer;
		private string mStatusIconID;
		private string mDateText;
		private TimeSpan mElapsedTime;
		private string mActivityLogText;
		private bool mIsActionRunning;
		private bool mCanCancelAction;
		private string mActivityMessage;
		private string mStatusMessage;
	}
}
