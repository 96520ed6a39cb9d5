/*
 * Keeps the UI's list of dynamic subsets in step with the subsets container and shows that list
 * through a collection view sorted by a custom comparer. Once the application-fully-initialized
 * message arrives, it subscribes to the container's loaded, added and removed events. Each of
 * those events is handed to the dispatcher's idle callback, which creates or disposes per-subset
 * view models and moves FeatureState between Active and Empty. Drag-over swaps the Index of the
 * dragged entry and the target entry, and completing the drop passes the dragged entry's index
 * back to its model. Activating a subset runs inside the same guard that wraps the
 * atomic-state-change handler.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Data;
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using System;
using System.Linq;

namespace Connecter.ViewModels.DynamicSubsets
{
	/// <summary>
	/// Exported with the Shared creation policy, so the composition container hands out a single
	/// instance.
	/// </summary>
	[ExportViewModel("DynamicSubsetsViewModel")]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal class DynamicSubsetsViewModel : DropHandlingViewModelBase
	{
		#region Exposed substructures
		internal IMessageDialog MessageDialog{get; private set;}
		internal IDispatcherService DispatcherService{get; private set;}
		internal ICurrentStateService CurrentStateService{get; private set;}
		internal IDynamicSubsetsManager DynamicSubsetsManager{get; private set;}
		internal IDynamicSubsetsContainer DynamicSubsetsContainer{get; private set;}
		internal IPopupNotificationsQueue PopupNotificationsQueue{get; private set;}
		/// <summary>
		/// One guard object is shared by ActivateApplicationState and the atomic-state-change
		/// handler, which tie their work together through it.
		/// </summary>
		internal EventCascadeGuard ApplicatoinStateChangeGuard{get; private set;}
		internal CommonContextMenuWithTargetViewModel ContextMenuViewModel{get; private set;}
		#endregion

		#region Private fields
		private bool mIsLoading;
		/// <summary>
		/// Backing store for the view. It holds either real subset view models or, while the
		/// feature is not Active, the sample entries.
		/// </summary>
		private readonly ObservableCollectionEx<DynamicSubsetViewModel> mDynamicSubsets;
		/// <summary>
		/// Its CustomSort is set in the constructor, so the displayed order comes from that
		/// comparer and not from insertion order.
		/// </summary>
		private readonly ListCollectionView mDynamicSubsetsCollectinView;
		private FeatureUIState mFeatureState;
		private bool mShowDisabledFeatureState;
		private string mDisabledFeatureText;
		#endregion

		#region Exposed properties
		/// <summary>
		/// Set to true when the app is fully initialized, and back to false only after the
		/// container's first load has been turned into view models.
		/// </summary>
		public bool IsLoading
		{
			get {return mIsLoading; }
			private set
			{
				if (mIsLoading == value) return;
				mIsLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}
		
		public ICollectionView DynamicSubsets
		{
			get {return mDynamicSubsetsCollectinView; }
		}
		
		/// <summary>
		/// Change notification is raised before OnFeatureStateChanged runs, and that handler may
		/// set this property again.
		/// </summary>
		public FeatureUIState FeatureState
		{
			get {return mFeatureState; }
			set
			{
				if (mFeatureState == value) return;
				var oldValue = mFeatureState;
				mFeatureState = value;
				OnPropertyChanged("FeatureState");
				OnFeatureStateChanged(oldValue, mFeatureState);
			}
		}
		
		/// <summary>
		/// Trace Active to Empty: the old value is Active, so nothing is cleared. The new value is
		/// not Active, so sample entries and the hint text are added, and the nested set to Empty
		/// returns at once because the value is unchanged. Trace Empty to Active: the old value is
		/// not Active, so the text is cleared and ClearSubsets disposes the samples. The new value
		/// is Active, so nothing more happens. A non-Active value other than Empty is turned into
		/// Empty by the nested set.
		/// </summary>
		private void OnFeatureStateChanged(FeatureUIState oldValue, FeatureUIState newValue)
		{
			if (oldValue != FeatureUIState.Active)
			{
				DisabledFeatureText = string.Empty;
				ClearSubsets();
			}

			if (newValue != FeatureUIState.Active)
			{
				CreateDummyEntries();
				DisabledFeatureText = "Use Dynamic Subsets to save navigation shortcuts to tags, folders " +
					"and searches. Click the + button to save the current navigation state.";
				FeatureState = FeatureUIState.Empty;
			}
		}
		
		
		/// <summary>
		/// The sample entries get fixed indices 0 to 4, which the sorted view uses to order them.
		/// </summary>
		private void CreateDummyEntries()
		{
			mDynamicSubsets.Add(new DynamicSubsetViewModel(this, "Doors, Sliding doors, folding doors", DynamicSubsetType.Tags, 0));
			mDynamicSubsets.Add(new DynamicSubsetViewModel(this, "Favorite tags (interiors)", DynamicSubsetType.Tags, 1));
			mDynamicSubsets.Add(new DynamicSubsetViewModel(this, "Leather and felt", DynamicSubsetType.SearchInAllFolders, 2));
			mDynamicSubsets.Add(new DynamicSubsetViewModel(this, "decays (Zbrush)", DynamicSubsetType.Directory, 3));
			mDynamicSubsets.Add(new DynamicSubsetViewModel(this, "rocks and branches (LOD1)", DynamicSubsetType.Directory, 4));
		}

		public bool ShowDisabledFeatureState
		{
			get {return mShowDisabledFeatureState; }
			set
			{
				if (mShowDisabledFeatureState == value) return;
				mShowDisabledFeatureState = value;
				OnPropertyChanged("ShowDisabledFeatureState");
			}
		}
		
		
		public string DisabledFeatureText
		{
			get { return mDisabledFeatureText; }
			set
			{
				if (string.Equals(mDisabledFeatureText, value)) return;
				mDisabledFeatureText = value;
				OnPropertyChanged("DisabledFeatureText");
			}
		}
		#endregion

		#region Commands
		public DelegateCommand AddDynamicSubsetCommand { get; private set; }

		/// <summary>
		/// The method is async void, so every exception is caught here and logged instead of
		/// escaping to the caller. Only InvalidApplicationState produces a message for the user;
		/// any other status needs no action in this method.
		/// </summary>
		private async void AddDynamicSubsetCommandAction()
		{
			try
			{
				var createResult = await DynamicSubsetsManager.CreateFromCurrentStateAsync();
				if(createResult.Status == 
					(
						CreateUpdateDynamicSubsetFromCurrentStateStatus.InvalidApplicationState
					))
				{
					PopupNotificationsQueue.PushWarnNotification(
						"To add new “Dynamic subsets”, first browse a folder,\nselect one or more tags or do a search.");
				}
			}
			
			catch(Exception ex)
			{
				Log.Error(ex, "Error while creating subset");
				PopupNotificationsQueue.PushUnexpectedErrorOccured();
			}
		}
		#endregion

		#region Drop handling
		/// <summary>
		/// Drop mode is entered under the same condition that allows the drop to complete: there
		/// must be both a drop target and a dragged subset.
		/// </summary>
		protected override bool CanEnterDropMode(DataObject data)
		{
			return CanCompleteDrop(data);
		}

		protected override bool CanCompleteDrop(DataObject data)
		{
			var dropTargetData = data.GetDropTargetData();
			var draggedDynamicSubset = data.GetDynamicSubset();
			return dropTargetData != null && draggedDynamicSubset != null;
		}

		protected override void OnDragOver(DataObject data)
		{
			var dropTargetData = data.GetDropTargetData();
			var draggedDynamicSubset = data.GetDynamicSubset();
			if (dropTargetData == null || draggedDynamicSubset == null) return;

			// The dragged view model is found by reference to its model. Data dragged from
			// elsewhere matches nothing and is ignored.
			var draggedSubsetVM = mDynamicSubsets.FirstOrDefault(vm =>
				object.ReferenceEquals(vm.DynamicSubset, draggedDynamicSubset));
			if(draggedSubsetVM != null)
			{
				var targetSubsetVM = dropTargetData.DropTargetAs<DynamicSubsetViewModel>();
				// The two indices are swapped. For example, a dragged index of 3 and a target
				// index of 1 become 1 and 3. Only the view models change at this point.
				var draggedIndex = draggedSubsetVM.Index;
				draggedSubsetVM.Index = targetSubsetVM.Index;
				targetSubsetVM.Index = draggedIndex;
			}
		}

		protected override void CompleteDrop(DataObject data)
		{
			var draggedDynamicSubset = data.GetDynamicSubset();
			if (draggedDynamicSubset == null) return;

			var draggedSubsetVM = mDynamicSubsets.FirstOrDefault(vm =>
				object.ReferenceEquals(vm.DynamicSubset, draggedDynamicSubset));
			if(draggedSubsetVM != null)
			{
				// The dragged entry's view-model index is written back to its subset only here,
				// once the drop completes.
				draggedSubsetVM.UpdateDynamicSubsetIndexFromViewModel();
			}
		}
		#endregion
		
		#region constructor
		[ImportingConstructor]
		public DynamicSubsetsViewModel(
			IMessageDialog messageDialog,
			IMessageMediator messageMediator,
			IDispatcherService dispatcherService,
			ICurrentStateService currentStateService,			
			IDynamicSubsetsManager dynamicSubsetsManager,
			IDynamicSubsetsContainer dynamicSubsetsContainer,
			IPopupNotificationsQueue popupNotificationsQueue)
		{
			MessageDialog = messageDialog;
			DispatcherService = dispatcherService;	
			CurrentStateService = currentStateService;											
			DynamicSubsetsManager = dynamicSubsetsManager;
			DynamicSubsetsContainer = dynamicSubsetsContainer;
			PopupNotificationsQueue = popupNotificationsQueue;

			AddDynamicSubsetCommand = new DelegateCommand(AddDynamicSubsetCommandAction);
			
			mDynamicSubsets = new ObservableCollectionEx<DynamicSubsetViewModel>();
			mDynamicSubsetsCollectinView = new ListCollectionView(mDynamicSubsets);
			// Sorting depends on this comparer. RefreshCollectionView re-applies it after indices
			// change.
			mDynamicSubsetsCollectinView.CustomSort = IndexableComprarer.Instance;
			
			ApplicatoinStateChangeGuard = new EventCascadeGuard();

			ContextMenuViewModel = new CommonContextMenuWithTargetViewModel(new object[] {
				new RenameDynamicSubsetContextMenuCommand(this),
				new UpdateDynamicSubsetContextMenuCommand(this),
				new DeleteDynamicSubsetContextMenuCommand(this)
			});

			// Subscription to the container is deferred until this message arrives, so nothing is
			// listened to during startup.
			messageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnAppFullyInitializedMessageHandler);
			messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnAppShuttingDownMessageHandler);
		}
		#endregion
		
		#region internal methods
		internal void RefreshCollectionView()
		{
			mDynamicSubsetsCollectinView.Refresh();
		}

		internal void ActivateApplicationState(DynamicSubsetViewModel dynamicSubsetViewModel)
		{
			ApplicatoinStateChangeGuard.ActivateForAsync(async () =>
			{
				try
				{
					var isApplied = await DynamicSubsetsManager.ActivateSubsetAsync(dynamicSubsetViewModel.DynamicSubset);
					
					// After a successful activation, the chosen view model becomes the only one
					// marked as matching. If activation is not applied, the flags are left as they
					// were.
					if(isApplied)
					{
						foreach(var model in mDynamicSubsets)
						{
							if(object.ReferenceEquals(model,dynamicSubsetViewModel)) continue;
							model.IsMatchingCurrentState = false;
						}
						
						dynamicSubsetViewModel.IsMatchingCurrentState = true;
					}
				}
				catch(Exception ex)
				{
					Log.Error(ex, "Error while activating state");
					PopupNotificationsQueue.PushUnexpectedErrorOccured();
				}
			}, false, null);
		}		
		#endregion
		
		#region Private methods
		/// <summary>
		/// Each view model is disposed before the collection is cleared.
		/// </summary>
		private void ClearSubsets()
		{
			foreach(var subsetVM in mDynamicSubsets)
			{
				subsetVM.Dispose();
			}
			mDynamicSubsets.Clear();
		}
		
		
		private void AddSubsets(IEnumerable<IDynamicSubset> subsets)
		{
			foreach(var subset in subsets)
			{
				var subsetVM = new DynamicSubsetViewModel(this, subset);
				mDynamicSubsets.Add(subsetVM);
			}
		}
		
		
		private void RemoveSubsets(IEnumerable<IDynamicSubset> subsets)
		{
			foreach(var subset in subsets)
			{
				// Matching is by reference. A subset with no view model is skipped.
				var subsetVM = mDynamicSubsets.FirstOrDefault(vm=>
					object.ReferenceEquals(vm.DynamicSubset, subset));
				if(subsetVM != null)
				{
					subsetVM.Dispose();
					mDynamicSubsets.Remove(subsetVM);
				}
			}
		}
		
		
		/// <summary>
		/// Empty is entered only when the container reports zero entities, regardless of how many
		/// view models remain.
		/// </summary>
		private void EnterEmptyStateIfNecessary()
		{
			if(DynamicSubsetsContainer.EntitiesCount == 0)
			{
				FeatureState = FeatureUIState.Empty;
			}
		}
		
		
		/// <summary>
		/// Active is set without any check. The setter does nothing if the state is already Active.
		/// </summary>
		private void ExitEmptyStateIfNecessary()
		{
			FeatureState = FeatureUIState.Active;
		}
		
		
		private void ResetIsMachingCurrentStateForVMs()
		{
			foreach(var model in mDynamicSubsets)
			{
				model.IsMatchingCurrentState = false;
			}
		}
		
		
		/// <summary>
		/// The work is deferred to application idle, and each view model recomputes its own
		/// matching flag.
		/// </summary>
		private void RefreshSubsetsMatchingCurrentState()
		{
			DispatcherService.OnApplicationIdle(() =>
				{
					foreach(var subsetModel in mDynamicSubsets)
					{
						subsetModel.RefreshIsMatchingCurrentState();
					}
				});
		}
		#endregion
		
		
		#region MessageMediator events
		private void OnAppFullyInitializedMessageHandler()
		{
			IsLoading = true;
			// All three container events are subscribed together. The loaded handler removes
			// itself after its first call.
			DynamicSubsetsContainer.EntitiesLoaded += OnDynamicSubsetsContainerEntitiesLoadedEventHandler;
			DynamicSubsetsContainer.EntitiesAdded += OnDynamicSubsetsContainerEntitiesAddedEventHandler;
			DynamicSubsetsContainer.EntitiesRemoved += OnDynamicSubsetsContainerEntitiesRemovedEventHandler;
		}

		private void OnAppShuttingDownMessageHandler()
		{

		}
		#endregion
		
		#region DynamicSubsetsContainer events
		private void OnDynamicSubsetsContainerEntitiesAddedEventHandler(object sender,
			SingleValueEventArgs<IEnumerable<IDynamicSubset>> e)
		{
			// Empty state is exited first so that its sample entries are cleared before the real
			// subsets are added.
			DispatcherService.OnApplicationIdle(() =>
				{
					ExitEmptyStateIfNecessary();

					AddSubsets(e.Value);
				});
		}
		
		
		private void OnDynamicSubsetsContainerEntitiesRemovedEventHandler(object sender,
			SingleValueEventArgs<IEnumerable<IDynamicSubset>> e)
		{
			DispatcherService.OnApplicationIdle(() =>
				{
					// Subsets are removed before the emptiness check, so removing the last one
					// switches the view to the sample entries.
					RemoveSubsets(e.Value);
					EnterEmptyStateIfNecessary();
				});
		}
		
		
		private void OnDynamicSubsetsContainerEntitiesLoadedEventHandler(object sender,
			SingleValueEventArgs<IEnumerable<IDynamicSubset>> e)
		{
			// Unsubscribing here means the initial load is handled once only. Later changes arrive
			// through the added and removed events.
			DynamicSubsetsContainer.EntitiesLoaded -= OnDynamicSubsetsContainerEntitiesLoadedEventHandler;

			DispatcherService.OnApplicationIdle(() =>
				{
					AddSubsets(e.Value);

					IsLoading = false;
					// Current-state changes are followed only after the initial subsets exist, so
					// there are view models to reset.
					CurrentStateService.CurrentAtomicStateChangeStarted +=
						OnCurrentStateServiceCurrentAtomicStateChangeStartedEventHandler;
					// If the load produced no entities, the view switches to Empty and shows the
					// sample entries with the hint text.
					EnterEmptyStateIfNecessary();
				});
		}
		#endregion
		
		#region State events
		private void OnCurrentStateServiceCurrentAtomicStateChangeStartedEventHandler(object sender,
			AtomicStateChangeStartedEventArgs e)
		{
			// The reset is wrapped in the guard shared with ActivateApplicationState, and the
			// reset itself is deferred to application idle.
			ApplicatoinStateChangeGuard.Guard(() =>
				{
					DispatcherService.OnApplicationIdle(() =>
						{
							// We should mark all items in the menu as non-active
							// before we really know if anything will be matched by the state
							ResetIsMachingCurrentStateForVMs();
						});
				});
		}
		
		private void OnCurrentStateServiceCurrentAtomicStateChangedEventHandler(object sender,
			AtomicStateChangedEventArgs e)
		{
		}	
		#endregion
	}
}
