/*
 * Abstract parent for action queues. Row view models reach its dispatcher and activity-history
 * services through it, and it holds a HasActions flag that raises a change notification only when
 * the value changes.
 */
using Connecter.Services;
using Connecter.UI;

namespace Connecter.ViewModels
{
	internal abstract class ActionsQueueViewModel : BaseViewModel, IInitializableViewModel
	{
		internal IDispatcherService DispatcherService { get; private set; }

		internal IActivityHistoryPresenterService ActivityHistoryPresenterService { get; private set;}
		
		protected ActionsQueueViewModel(IDispatcherService dispatcherService, IActivityHistoryPresenterService activityHistoryPresenterService)
		{
			DispatcherService = dispatcherService;
			ActivityHistoryPresenterService = activityHistoryPresenterService;
		}
		public virtual void Initialize() { }

		/// <summary>
		/// These are empty hooks for derived queues; this class neither removes actions nor reacts
		/// to a row being selected.
		/// </summary>
		internal virtual void RemoveFinishedActions()
		{			
		}

		public bool HasActions
		{
			get { return mHasActions; }
			set {
				if (mHasActions == value)
					return;

				mHasActions = value;
				OnPropertyChanged("HasActions");
			}
		}

		internal virtual void HandleIsSelectedChanged(ActionInQueueViewModel vm)
		{
		}

		bool mHasActions;
	}
}
