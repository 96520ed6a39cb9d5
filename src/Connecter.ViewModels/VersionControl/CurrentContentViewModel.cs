/*
 * Backs the row that shows an item's current local content in a version history: its version text,
 * dates, size, file name, thumbnail and workflow statuses. Property changes on the item or its
 * file description are sent to the dispatcher, which schedules a delayed call to Refresh. Each
 * refresh runs under an async lock: it reformats the dates, asks the parent's version control
 * system for the content status, rebuilds the statuses and then raises RefreshFinished.
 * InitializeAsync must run first to load the thumbnail. Disposal cancels pending status queries
 * and detaches the change handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Connecter.Components;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.Threading;
using Connecter.ViewModels.Previews;
using Connecter.Components.Lightbox;
using System.Windows.Data;
using sybelio.Diagnostics;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Collections;

namespace Connecter.ViewModels.VersionControl
{
	internal class CurrentContentViewModel : VirtualizedDataGridRowViewModelBase
	{
		public event EventHandler RefreshFinished;

		private readonly VersionControlVersionHistoryViewModel mParent;
		private readonly IBaseItem mItem;

		/// <summary>
		/// Serializes refreshes so that overlapping triggers, such as a file change during an
		/// update to the latest version, cannot interleave their date, status and thumbnail
		/// updates.
		/// </summary>
		private readonly AsyncLock mRefreshLock = new AsyncLock();

		/// <summary>
		/// Cancelled in OnDispose, which stops a status query still in flight for this row.
		/// </summary>
		private readonly CancellationTokenSource mCancellationTokenSource;
		private readonly CancellationToken mCancellation;

		private readonly DelayedOperationHelper mDelayedRefreshHelper;

		private string mVersion;
		private bool mIsContentMissing;
		private string mDateCreated;
		private string mDateModified;

		private readonly sybelio.Collections.ObservableCollectionEx<StatusViewModel> mStatuses;
		private readonly ListCollectionView mStatusesCollectionView;

		public CurrentContentViewModel(VersionControlVersionHistoryViewModel parent)
		{
			this.mParent = parent;
			this.mItem = parent.Item;

			ThumbnailViewModel = new PreviewThumbnailViewModel(GetThumbnailAsync, OpenPreviewInLightbox);

			mDelayedRefreshHelper = new DelayedOperationHelper(Refresh);

			mItem.PropertyChanged += OnItemPropertyChangedEventHandler;
			((INotifyPropertyChanged)mItem.FileDescription).PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;

			mCancellationTokenSource = new CancellationTokenSource();
			mCancellation = mCancellationTokenSource.Token;

			mStatuses = new sybelio.Collections.ObservableCollectionEx<StatusViewModel>();
			mStatusesCollectionView = new ListCollectionView(mStatuses);
			mStatusesCollectionView.CustomSort = new StatusComparer();
		}

		internal IVersionDetails FileContentVersion { get; private set; }

		internal FileContentStatus FileContentStatus { get; private set; }

		/// <summary>
		/// The thumbnail is loaded here, so the first refresh passes false to avoid loading it a
		/// second time.
		/// </summary>
		internal async Task InitializeAsync()
		{
			ThumbnailViewModel.LoadThumbnailIfNotLoaded();

			await RefreshAsync(false);
		}

		/// <summary>
		/// Fire-and-forget: the task is not awaited, and RefreshAsync handles its own errors.
		/// </summary>
		internal void Refresh()
		{
			RefreshAsync();
		}

		private async Task RefreshAsync(bool reloadThumbnail = true)
		{
			try
			{
				using (await mRefreshLock.AcquireLockAsync())
				{
					RefreshDateCreated();
					RefreshDateModified();
					await RefreshContentStatusAsync();

					if (reloadThumbnail)
						await ThumbnailViewModel.ReloadThumbnailAsync();
				}

				// Raised after the lock is released. A failed status query does not prevent it,
				// because RefreshContentStatusAsync swallows its own exceptions. A failing
				// thumbnail reload does skip it.
				RaiseRefreshFinished();
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception ex)
			{
				// Logging is pushed to the thread pool, so the awaiting caller does not wait for
				// it.
				Task.Run(() => { Log.Error(ex, "Error while refreshing"); });
			}
		}

		/// <summary>
		/// Clears the list and refills it, so a null version leaves it empty. The collection view
		/// orders the result through StatusComparer.
		/// </summary>
		private void RefreshStatuses(IVersionDetails version)
		{
			this.mStatuses.Clear();

			if (version != null)
			{
				foreach (var status in version.Statuses)
					this.mStatuses.Add(new StatusViewModel(status, mParent.WorkflowsContainer.GetWorkflowOrderingPriorityForStatus(status)));
			}
		}

		private void RefreshDateCreated()
		{
			DateCreated = DateTimeFormatter.Format(mItem.FileDescription.CreationTime);
		}

		private void RefreshDateModified()
		{
			DateModified = DateTimeFormatter.Format(mItem.FileDescription.LastWriteTime);
		}

		private async Task RefreshContentStatusAsync()
		{
			try
			{
				// Without ForceRefresh the status is read from cache, keeping a refresh cheap enough
				// to run on every file change.
				FileContentStatusResult result = await mParent.VersionControlSystem.GetFileContentStatusForItemAsync(mItem, GetFileContentStatusOptions.None, mCancellation);
				// Both raw values are stored before the display text changes, so the parent's
				// command refresh reads the current status.
				FileContentStatus = result.Status;
				FileContentVersion = result.Version;

				// A version is tested before missing content, so a result with both still shows its
				// version number.
				if (result.Version != null)
				{
					IsContentMissing = false;
					Version = result.Version.VersionNumber.ToString();
				}
				else if (result.Status == FileContentStatus.MissingContent)
				{
					IsContentMissing = true;
					Version = "Local content is missing or not accessible";
				}
				else
				{
					IsContentMissing = false;
					Version = "non-versioned content";
				}

				// Receives null in the missing and non-versioned cases, which clears any statuses
				// left from an earlier result.
				RefreshStatuses(result.Version);

				// Lets the parent re-evaluate which commands apply to the current content after
				// the status changes.
				mParent.RefreshCurrentContentCommands();
			}
			catch (Exception) { }
		}

		internal async Task UpdateToLatestVersionAsync()
		{
			try
			{
				// mParent.Item is the same item that the constructor stored in mItem. The refresh
				// afterwards also reloads the thumbnail.
				await mParent.VersionControlSystem.RevertFileContentToLatestVersionAsync(mParent.Item);
				await RefreshAsync();
			}
			catch (Exception ex)
			{
				Task.Run(() => { Log.Error(ex, "Error while updating to latest version"); });
			}
		}

		public string Version
		{
			get { return this.mVersion; }
			private set
			{
				// Skips the notification when the text is unchanged, so repeated refreshes do not
				// make bindings update.
				if (string.Equals(this.mVersion, value))
					return;

				this.mVersion = value;
				OnPropertyChanged("Version");
			}
		}

		public PreviewThumbnailViewModel ThumbnailViewModel { get; private set; }

		public bool IsContentMissing
		{
			get { return this.mIsContentMissing; }
			set
			{
				if (this.mIsContentMissing == value)
					return;

				this.mIsContentMissing = value;
				OnPropertyChanged("IsContentMissing");
			}
		}

		/// <summary>
		/// Read from the file description every time it is accessed. Nothing in this class raises a
		/// change notification for it.
		/// </summary>
		public string Size
		{
			get { return FileAttributesFormatter.FormatFileSize(mItem.FileDescription.Size); }
		}

		public string DateCreated
		{
			get { return this.mDateCreated; }
			set
			{
				if (string.Equals(this.mDateCreated, value))
					return;

				this.mDateCreated = value;
				OnPropertyChanged("DateCreated");
			}
		}

		public string DateModified
		{
			get { return this.mDateModified; }
			set
			{
				if (string.Equals(this.mDateModified, value))
					return;

				this.mDateModified = value;
				OnPropertyChanged("DateModified");
			}
		}

		public string Filename
		{
			get { return mItem.FileName.Value; }
		}

		public ICollectionView Statuses
		{
			get { return mStatusesCollectionView; }
		}

		private Task<BitmapSource> GetThumbnailAsync()
		{
			// Uses the parent's cancellation token, not this row's, so disposing the row does not
			// stop a thumbnail load.
			return mParent.ItemPreviewsManager.GetMainPreviewThumbnailAsync(mItem, GetItemPreviewImageOptions.None, mParent.Cancellation);
		}

		private void OpenPreviewInLightbox()
		{
			mParent.LightboxPresenterService.ShowAsync(this.mItem);
		}

		private void RaiseRefreshFinished()
		{
			var handler = this.RefreshFinished;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void OnItemPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Only these two item properties trigger a refresh. The handler is queued on the
			// dispatcher before the delayed refresh starts.
			if (e.PropertyName == "IsFileMissingInFS" || e.PropertyName == "VersionStatuses")
				mParent.DispatcherService.BeginInvoke(() => { mDelayedRefreshHelper.StartDelayedOperation(); });
		}

		private void OnFileDescriptionPropertyChangedEventHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Unlike the item handler, any property change on the file description schedules a
			// refresh.
			mParent.DispatcherService.BeginInvoke(() => { mDelayedRefreshHelper.StartDelayedOperation(); });
		}

		protected override void OnDispose()
		{
			base.OnDispose();

			// Cancelled before disposal, so an in-flight status query sees the cancellation and
			// not a disposed source.
			mCancellationTokenSource.Cancel();
			mCancellationTokenSource.Dispose();
			ThumbnailViewModel.Dispose();

			mItem.PropertyChanged -= OnItemPropertyChangedEventHandler;
			((INotifyPropertyChanged)mItem.FileDescription).PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
		}
	}

	/// <summary>
	/// Sorts in ascending order of OrderingPriority. For example, statuses with priorities 3 and 1
	/// are shown with 1 first. A casting error is thrown for any item that is not a
	/// StatusViewModel.
	/// </summary>
	internal class StatusComparer : System.Collections.IComparer
	{
		public int Compare(object x, object y)
		{
			return ((StatusViewModel)x).OrderingPriority.CompareTo(((StatusViewModel)y).OrderingPriority);
		}
	}

	internal class StatusViewModel
	{
		public StatusViewModel(Status status, int workflowOrderingPriority)
		{
			// For a workflow "Review" with a status "Approved", the tooltip reads "Review:
			// Approved".
			Tooltip = string.Format("{0}: {1}", status.WorkflowName, status.Name);
			Brush = new SolidColorBrush(status.Color);
			OrderingPriority = workflowOrderingPriority;
		}

		public string Tooltip { get; private set; }
		public Brush Brush { get; private set; }
		public int OrderingPriority { get; private set; }
	}
}
