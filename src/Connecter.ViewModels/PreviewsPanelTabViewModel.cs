/*
 * Base for preview-panel tabs that tracks whether a tab is enabled, available, active and in a
 * session, and asks derived classes through GetStatusForSelection whether the current items
 * selection suits them. Hosts call StartSession with a selection snapshot and later call
 * EndSession. StartSession only opens a session and stores availability and relevance when the tab
 * is enabled. Derived classes signal the host through ShowMe, HideMe and ActivateMe, which raise
 * request objects. Exceptions in the session and status methods are logged on a thread-pool task
 * instead of propagating.
 */
namespace Connecter.ViewModels {
	using sybelio;
	using sybelio.Diagnostics;
	using System;
	using System.Threading.Tasks;
	using System.Windows;
	using System.Windows.Media;
	using Connecter.Model;

	internal abstract class PreviewsPanelTabViewModel : InputEventHandlingViewModelBase, IPreviewsPanelTabViewModel {
		protected readonly IItemsSelection mItemsSelection;
		protected readonly ICurrentStateService mStateService;
		private bool mIsAvailable;
		private bool mIsActiveTab;
		private bool mIsLoading;

		private readonly ViewModelRequest mShowMeRequest;
		private readonly ViewModelRequest mHideMeRequest;
		private readonly ViewModelRequest mActivateMeRequest;
		protected readonly ViewModelRequest mDeactivateMeRequest;

		protected PreviewsPanelTabViewModel(ICurrentStateService stateService) {
			mStateService = stateService;
			mItemsSelection = mStateService.ItemsSelection;
			mShowMeRequest = new ViewModelRequest(this);
			mHideMeRequest = new ViewModelRequest(this);
			mActivateMeRequest = new ViewModelRequest(this);
			mDeactivateMeRequest = new ViewModelRequest(this);
		}

		public Geometry IconGeometry {
			// Looks the IconID key up in the application resources on every read; a missing key or
			// a resource that is not a Geometry yields null.
			get { return Application.Current.TryFindResource(IconID) as Geometry; }
        }

		public virtual PreviewsPanelInitResult Initialize() {
			return PreviewsPanelInitResult.Keep;
		}

		public bool IsEnabled { get; private set; }

		public void Enable() {
			IsEnabled = true;
			OnEnabled();
		}
		
		public void Disable() {
			IsEnabled = false;
			IsAvailable = false;
			// Disabling resets every availability indicator, and float.MinValue places the tab's
			// relevance below any other value a status can report.
			Relevance = float.MinValue;
			HasActiveSession = false;
			OnDisabled();
		}

		protected abstract string IconID { get; }
		
		public abstract string ToolTip { get; }

		public bool IsAvailable {
			get { return mIsAvailable; }
			set {
				if (mIsAvailable == value) {
					return;
				}
				mIsAvailable = value;
				OnPropertyChanged("IsAvailable");
			}
		}

		public bool IsActiveTab {
			get { return mIsActiveTab; }
			set {
				if (mIsActiveTab == value) {
					return;
				}
				mIsActiveTab = value;
				OnPropertyChanged("IsActiveTab");
				OnIsActiveTabChanged();
			}
		}

		protected virtual void OnIsActiveTabChanged() {
		}

		/// <summary>
		/// Only updates IsTargetingCurrentContext; unlike RefreshStatusForSelection it leaves
		/// IsAvailable and Relevance untouched.
		/// </summary>
		public void CheckIsTargetingCurrentContext(ItemsSelectionSnapshot selectionSnapshot) {
			try {
				TabViewModelStatus newStatus = GetStatusForSelection(selectionSnapshot);
				IsTargetingCurrentContext = newStatus.IsAvailable;
			} catch (Exception ex) {
				Task.Run(() => Log.Error(ex, "Error while checking status"));
			}
		}

		public bool IsTargetingCurrentContext { get; set; }

		public bool HasActiveSession { get; set; }

		public void StartSession(ItemsSelectionSnapshot selectionSnapshot) {
			try {
				// Cleared first so that a disabled tab ends this call with no active session.
				HasActiveSession = false;
                if (IsEnabled) {
					HasActiveSession = true;
					OnStartSession(selectionSnapshot);
					RefreshStatusForSelection(selectionSnapshot);
				} else {
					//let's still refresh the ui availability
					GetStatusForSelection(selectionSnapshot);
				}
			} catch (Exception ex) {
				Task.Run(() => Log.Error(ex, "Error while checking status"));
			}
		}

		public bool IsLoading {
			get { return mIsLoading; }
			protected set {
				if (mIsLoading == value) {
					return;
				}
				mIsLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		public void EndSession() {
			try {
				// Without an active session nothing is reset. Setting IsActiveTab to false first
				// runs OnIsActiveTabChanged, so derived classes handle deactivation before
				// OnEndSession.
				if (HasActiveSession) {
					IsActiveTab = false;
					IsAvailable = false;
					IsTargetingCurrentContext = false;
					OnEndSession();
				}
			} catch (Exception ex) {
				Task.Run(() => Log.Error(ex, "Error in EndSession"));
			}
		}
		
		public IViewModelRequest ShowMeRequest { get { return mShowMeRequest; } }

		public IViewModelRequest HideMeRequest { get { return mHideMeRequest; } }

		public IViewModelRequest ActivateMeRequest { get { return mActivateMeRequest; } }

		public IViewModelRequest DeactivateMeRequest { get { return mDeactivateMeRequest; } }

		internal float Relevance { get; private set; }

		internal virtual bool UsesSettings {
			get { return false; }
		}

		protected void ShowMe() {
			// The early return means the show request is raised only on a change from not
			// available to available.
			if (IsAvailable) {
				return;
			}
			IsAvailable = true;
			IsTargetingCurrentContext = true;
			mShowMeRequest.Raise();
		}

		protected void HideMe() {
			if (IsAvailable == false) {
				return;
			}
			IsAvailable = false;
			IsTargetingCurrentContext = false;
			mHideMeRequest.Raise();
		}

		protected void ActivateMe() {
			// The request is raised only while the tab is not active; making it active is left to
			// whoever handles the request.
			if (IsActiveTab == false) {
				mActivateMeRequest.Raise();
			}
		}

		protected void RefreshAvailabilityForCurrentSelection() {
			// Takes a fresh snapshot of the shared selection, which lets derived classes
			// re-evaluate availability outside a StartSession call.
			RefreshStatusForSelection(mItemsSelection.GetSnapshot());
		}

		private void RefreshStatusForSelection(ItemsSelectionSnapshot selectionSnapshot) {
			try {
				var updatedStatus = GetStatusForSelection(selectionSnapshot);
				IsAvailable = updatedStatus.IsAvailable;
				Relevance = updatedStatus.Relevance;
			} catch (Exception ex) {
				Task.Run(() => Log.Error(ex, "Error while checking status"));
			}
		}
		protected abstract TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot);
		protected virtual void OnEnabled() {
		}

		protected virtual void OnDisabled() {
		}

		protected virtual void OnEndSession() {
		}

		protected virtual void OnStartSession(ItemsSelectionSnapshot selectionSnapshot) {
		}
	}
}
