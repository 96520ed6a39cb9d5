/*
 * Keeps five detail view models in step with the current item selection while the file-details
 * panel is visible. The constructor builds the children and then follows UIState's
 * IsFileDetailsPanelVisible. When the panel is shown, it activates each child, pushes the current
 * selection, and subscribes to selection changes and ItemExtensionChanged messages. When the panel
 * is hidden, it undoes those steps and clears HasItemsToShow. Snapshots from either source reach
 * RefreshSelectedItems, which hands them to each child in the fixed order of mViewModels.
 */
using Connecter.Composition;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.UI.Items;
using Connecter.Components.Feedback;
using Connecter.Components.ItemTagsManagement;
using Connecter.Components.ManageExternalFiles;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using sybelio.ComponentModel;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ItemDetails
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[ExportViewModel("ItemDetailsMainViewModel")]
	class ItemDetailsMainViewModel : BaseViewModel
	{
		/// <summary>
		/// Process-wide UI state taken from UIState.Instance; its IsFileDetailsPanelVisible
		/// property decides whether the children are active.
		/// </summary>
		readonly UIState mUIState;
		readonly IDispatcherService mDispatcher;
		readonly ICurrentStateService mStateService;
		/// <summary>
		/// Built once in the constructor and never changed; this array order is the order in which
		/// children receive PanelActivated, PanelDeactivated and SelectionChanged.
		/// </summary>
		readonly IEnumerable<IItemDetailsViewModel> mViewModels;

		bool mHasItemsToShow;

		#region Properties

		/// <summary>
		/// True while the last pushed snapshot had selected elements; forced to false when the
		/// panel is hidden. The setter raises PropertyChanged only when the value really changes.
		/// </summary>
		public bool HasItemsToShow
		{
			get { return mHasItemsToShow; }

			set
			{
				if (mHasItemsToShow == value)
				{
					return;
				}

				mHasItemsToShow = value;
				OnPropertyChanged("HasItemsToShow");
			}
		}

		public FileDetailsViewModel FileDetailsViewModel { get; private set; }

		public MaxItemDetailsViewModel MaxItemDetailsViewModel { get; private set; }

		public ItemMetadataDetailsViewModel ItemMetadataDetailsViewModel { get; private set; }

		public CustomPropertiesDetailsViewModel CustomPropertiesDetailsViewModel { get; private set; }

		public TypeSpecificItemDetailsViewModel TypeSpecificItemDetailsViewModel { get; private set; }

		#endregion

		#region Constructor

		[ImportingConstructor]
		public ItemDetailsMainViewModel(
			IItemsManager itemsManager,
			IMessageDialog messageDialog,
			IDispatcherService dispatcher,
			IItemTypeSystem itemTypeSystem,
			IIconsProvider tagIconsProvider,
			IKeyboardService keyboardService,
			IMessageMediator messageMediator,
			ICurrentStateService stateService,
			IMaxAssetsManager maxAssetsManager,
			IPermissionsManager permissionsManager,
			IFeedbackToolsSuite feedbackToolsSuite,
			IWorkflowsContainer workflowsContainer,
			IRepositoriesManager repositoriesManager,
			IVersionControlSystem versionControlSystem,
			IPopupNotificationsQueue popupNotificationsQueue,
			IItemCollectionsContainer itemsCollectionsContainer,
			IItemCustomPropertiesManager itemCustomPropertiesManager,
			IVersionHistoryPresenterService versionHistoryPresenterService,
			IVersionWorkflowsPresenterService versionWorkflowsPresenterService,
			ICustomPropertyDefinitionsContainer customPropertyDefinitionsContainer,
			IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService,
			IManageExternalFilesPresenterService manageExternalFilesPresenterService,
			IItemTagsManagementComponentPresenterService itemTagsManagementComponentPresenterService,
			[ImportMany] IEnumerable<IItemDisplayInfoProviderFactory> itemDisplayInfoProviderFactories)
		{
			mUIState = UIState.Instance;
			mDispatcher = dispatcher;
			mStateService = stateService;

			FileDetailsViewModel = new FileDetailsViewModel(dispatcher, messageMediator, itemTypeSystem, itemsManager, repositoriesManager, stateService, popupNotificationsQueue);
			ItemMetadataDetailsViewModel = new ItemMetadataDetailsViewModel(itemsManager, messageDialog, tagIconsProvider, dispatcher, feedbackToolsSuite, workflowsContainer, stateService, versionControlSystem, popupNotificationsQueue, itemsCollectionsContainer, versionHistoryPresenterService, versionWorkflowsPresenterService, addNewVersionDialogPresenterService, itemTagsManagementComponentPresenterService);
			MaxItemDetailsViewModel = new MaxItemDetailsViewModel(messageDialog, messageMediator, stateService, maxAssetsManager, permissionsManager, manageExternalFilesPresenterService);
			TypeSpecificItemDetailsViewModel = new TypeSpecificItemDetailsViewModel(dispatcher, stateService, itemDisplayInfoProviderFactories);

			CustomPropertiesDetailsViewModel = new CustomPropertiesDetailsViewModel(keyboardService, dispatcher, popupNotificationsQueue, itemCustomPropertiesManager, customPropertyDefinitionsContainer);

			//set views up
			mViewModels = new IItemDetailsViewModel[] {FileDetailsViewModel, MaxItemDetailsViewModel, ItemMetadataDetailsViewModel, TypeSpecificItemDetailsViewModel, CustomPropertiesDetailsViewModel};

			//listen to 'toggle' setting changes to notify the services about the changes
			mUIState.PropertyChanged += OnUIStatePropertyChangedEventHandler;
			// The UIState handler reacts only to later changes, so if the panel is already visible
			// at construction, the show path has to run here once.
			if (mUIState.IsFileDetailsPanelVisible)
			{
				HandleFileDetailsPanelShown();
			}

			MessageBus.RegisterEventHandler<ItemExtensionChanged>(OnItemExtensionChangedDomainEventHandler, EventRegistrationOptions.None);
		}

		#endregion

		#region Non-public Methods

		/// <summary>
		/// A child that throws is logged and skipped, so the remaining children still receive the
		/// snapshot. The outer catch keeps any other failure from reaching the event or message
		/// source. Logging is queued with Task.Run and does not block the caller.
		/// </summary>
		void RefreshSelectedItems(ItemsSelectionSnapshot selectionSnapshot)
		{
			//any exception in this method must be handled
			try
			{
				HasItemsToShow = selectionSnapshot.HasSelectedElements;

				//pass the info to all view models
				foreach (var viewModel in mViewModels)
				{
					try
					{
						viewModel.SelectionChanged(selectionSnapshot);
					}
					catch (Exception ex)
					{
						//eat the exception
						//log it
						Task.Run(() => Log.Error(ex, "Error while refreshing items"));
					}
				}
			}
			catch (Exception ex)
			{
				//eat exception
				Task.Run(() => Log.Error(ex, "Error while refreshing items"));
			}
		}

		void HandleFileDetailsPanelHidden()
		{
			// Pairs with the registration in HandleFileDetailsPanelShown, so a hidden panel does
			// no refresh work on extension changes.
			MessageBus.UnregisterEventHandler<ItemExtensionChanged>(OnItemExtensionChangedDomainEventHandler);

			// Without this, selection changes would keep pushing snapshots into deactivated
			// children.
			mStateService.ItemsSelection.ItemsSelectionChanged -= OnItemsSelectionChangedEventHandler;

			foreach (var viewModel in mViewModels)
			{
				viewModel.PanelDeactivated();
			}

			// The hidden panel shows nothing (its view shows the details while HasItemsToShow).
			HasItemsToShow = false;
		}

		/// <summary>
		/// Children are activated before they get their first SelectionChanged, and the
		/// subscriptions come last, so no event can reach a child that has not been activated yet.
		/// </summary>
		void HandleFileDetailsPanelShown()
		{
			foreach (var viewModel in mViewModels)
			{
				viewModel.PanelActivated();
			}

			//check if we need to refresh the currently selected items
			if (mStateService.ItemsSelection.SelectedItems.Any())
			{
				// Pushed only when something is selected. With an empty selection, HasItemsToShow
				// keeps its value, which is false after a hide.
				RefreshSelectedItems(mStateService.ItemsSelection.GetSnapshot());
			}

			//listen to selection changes
			mStateService.ItemsSelection.ItemsSelectionChanged += OnItemsSelectionChangedEventHandler;

			//register for item extension changed events
			MessageBus.RegisterEventHandler<ItemExtensionChanged>(OnItemExtensionChangedDomainEventHandler, EventRegistrationOptions.None);
		}

		#endregion

		#region Eventhandling Methods

		void OnItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e)
		{
			RefreshSelectedItems(e.SelectionSnapshot);
		}

		/// <summary>
		/// The message can arrive on any thread, so the refresh is marshalled through the
		/// dispatcher. The visibility and selection check runs inside the callback, so a panel
		/// hidden in the meantime gets no refresh.
		/// </summary>
		void OnItemExtensionChangedDomainEventHandler(ItemExtensionChanged evnt)
		{
			mDispatcher.BeginInvoke(
				() =>
				{
					if (mUIState.IsFileDetailsPanelVisible && mStateService.ItemsSelection.HasSelectedItems)
					{
						RefreshSelectedItems(mStateService.ItemsSelection.GetSnapshot());
					}
				});
		}

		void OnUIStatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			// Other UIState property changes are ignored.
			if (e.PropertyName == "IsFileDetailsPanelVisible")
			{
				if (mUIState.IsFileDetailsPanelVisible)
				{
					HandleFileDetailsPanelShown();
				}
				else
				{
					HandleFileDetailsPanelHidden();
				}
			}
		}

		#endregion
	}
}
