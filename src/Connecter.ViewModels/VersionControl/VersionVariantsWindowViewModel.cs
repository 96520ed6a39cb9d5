/*
 * Backs a window that shows one version of an item together with that version's variants.
 * Initialize fetches the variants from IVersionControlSystem while holding an async lock. It then
 * builds a single version row and one row per variant, and selects the first variant. Each variant
 * row's IsSelected change is mirrored into SelectedVariants, and changes there re-evaluate the
 * variant commands; any executed command re-evaluates all commands. RefreshVariants re-syncs the
 * rows with storage after a removal or a matching version-control action, and OnDispose cancels
 * pending work, unhooks every subscription and hands WindowSettings back to the provider.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter;
using Connecter.Composition;
using Connecter.Threading;
using Connecter.Model;
using Connecter.Model.Items;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.UI;
using Connecter.UI.Items;
using Connecter.Components.Lightbox;
using Connecter.Components.VideoPlayer;
using Connecter.Components.ModelsVisualizer;

using System.Windows.Data;
using System.Collections.Specialized;
using sybelio;
using sybelio.Collections;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.VersionControl
{
	[ExportViewModel ( "VersionVariantsWindowViewModel" )]
	[PartCreationPolicy ( CreationPolicy.NonShared )]
	class VersionVariantsWindowViewModel : WindowAwareViewModelBase, ISupportLoadingViewModel, IInitializableViewModel<ShowVersionVariantsOptions>
	{
		#region fields

		/// <summary>
		/// Cancelled and disposed in OnDispose; its token goes to every fetch and lock wait and to
		/// each child view model, so their pending work can stop once the window is disposed.
		/// </summary>
		readonly CancellationTokenSource mCancellationTokenSource;
		readonly CancellationToken mCancellation;
		/// <summary>
		/// Serializes Initialize and RefreshVariants so their fetches and their edits of mVariants
		/// never interleave.
		/// </summary>
		readonly AsyncLock mOperationsLock = new AsyncLock();
		/// <summary>
		/// The same guard wraps RemoveVariantsAsync (ActivateForAsync) and the refresh started by
		/// ActionFinished (Guard), which ties those two refresh paths together.
		/// </summary>
		readonly EventCascadeGuard mRefreshGuard = new EventCascadeGuard ();
		private bool mIsLoading;
		/// <summary>
		/// Initialize adds the window's one VersionInVariantsViewViewModel here; the list exists so
		/// the view can bind to it as a collection.
		/// </summary>
		readonly ObservableCollectionEx<VersionViewModel> mVersions;
		readonly ListCollectionView mVersionsViewModel;
		/// <summary>
		/// Source list for mVariantsCollectionView, whose custom sort means view order is not
		/// insertion order.
		/// </summary>
		readonly ObservableCollectionEx<VariantViewModel> mVariants;
		readonly ListCollectionView mVariantsCollectionView;
		/// <summary>
		/// Set in Initialize; RefreshVariants reads its VersionDetails, so a refresh is only valid
		/// after Initialize has built it.
		/// </summary>
		VersionInVariantsViewViewModel mVersionViewModel;
		#endregion

		#region imports

		[Import]
		internal IItemTypeSystem ItemTypeSystem { get; private set; }

		[Import]
		internal ISettingsManager SettingsManager { get; private set; }

		[Import]
		internal IMessageDialog MessageDialog { get; private set; }

		[Import]
		internal IWorkflowsContainer WorkflowsContainer { get; private set; }

		[Import]
		internal ISettingsDialog SettingsDialog { get; private set; }
		
		[Import]
		internal IMultiButtonDialog MultiButtonDialog { get; private set; }

		[Import]
		internal ITextInputDialog TextInputDialog { get; private set; }

		[Import]
		internal IFolderBrowserDialog FolderBrowserDialog { get; private set; }

		[Import]
		internal IDispatcherService DispatcherService { get; private set; }

		[Import]
		internal IPreviewsGenerator PreviewsGenerator { get; private set; }

		[Import]
		internal IItemPreviewsManager ItemPreviewsManager { get; private set; }

		[Import]
		internal IVersionControlSystem VersionControlSystem { get; private set; }

		[Import]
		internal ILightboxPresenterService LightboxPresenterService { get; private set; }

		[Import]
		internal Connecter.Components.VideoPlayer.IVideoPlayerPresenterService VideoPlayerPresenterService { get; private set; }

		[Import]
		internal IModelsVisualizerPresenterService ModelsVisualizerPresenterService { get; private set; }

		[Import]
		internal IVersionVariantsPresenterService VersionVariantsPresenterService { get; private set; }

		[Import]
		internal IAddNewVersionDialogPresenterService AddNewVersionDialogPresenterService { get; private set; }

		[Import]
		internal IVersionControlSyncQueuePresenterService VersionControlSyncQueuePresenterService { get; private set; }

		[Import]
		internal IVersionActivityHistoryPresenterService VersionActivityHistoryPresenterService { get; private set; }

		[Import]
		internal IVersionWorkflowsPresenterService VersionWorkflowsPresenterService { get; private set; }

		[Import]
		internal IVersionControlSettingsProvider VersionControlSettingsProvider { get; private set; }

		#endregion

		#region design

		/// <summary>
		/// Taken from the options in Initialize, passed to every new VariantViewModel, and compared
		/// by reference in the ActionFinished handler.
		/// </summary>
		internal IBaseItem Item { get; private set; }

		#endregion

		#region design
		/// <summary>
		/// Setting the same value does nothing; a real change notifies bindings and then
		/// re-evaluates every command.
		/// </summary>
		public bool IsLoading
		{
			get { return mIsLoading; }
			set
			{
				if ( mIsLoading == value )
					return;

				mIsLoading = value;
				OnPropertyChanged ( nameof ( IsLoading ) );
				OnIsLoadingChanged ();
			}
		}

		private void OnIsLoadingChanged ()
		{
			RefreshCommands ();
		}

		/// <summary>
		/// Kept in step with each row's IsSelected by
		/// OnVariantViewModelPropertyChangedEventHandler; any change here refreshes the variant
		/// commands.
		/// </summary>
		public ObservableCollectionEx<VariantViewModel> SelectedVariants
		{
			get;
			private set;
		}

		public ICollectionView Versions
		{
			get { return mVersionsViewModel; }
		}

		public ICollectionView Variants
		{
			get { return mVariantsCollectionView; }
		}

		public IEnumerable<ViewModelCommand> VersionCommands
		{
			get;
			private set;
		}

		public IEnumerable<ViewModelCommand> VariantCommands
		{
			get;
			private set;
		}

		/// <summary>
		/// Exposes the version control system object itself for binding.
		/// </summary>
		public object Settings
		{
			get { return VersionControlSystem; }
		}

		public IEnumerable<ViewModelCommandGroup> HeaderCommandGroups
		{
			get; private set;
		}

		/// <summary>
		/// Unlike IsLoading, the setter raises PropertyChanged on every assignment, even with the
		/// same instance.
		/// </summary>
		public VersionInVariantsViewViewModel VersionViewModel
		{
			get { return this.mVersionViewModel; }
			private set
			{
				this.mVersionViewModel = value;
				this.OnPropertyChanged(nameof(this.VersionViewModel));
			}
		}

		public VersionVariantsWindowSettings WindowSettings
		{
			get;
			private set;
		}
		#endregion

		#region construction

		/// <summary>
		/// The services the constructor itself uses (the commands read permissions from
		/// VersionControlSystem when created) come in here; MEF sets the other imports afterwards.
		/// </summary>
		[ImportingConstructor]
		public VersionVariantsWindowViewModel ( IVersionControlSystem versionControlSystem, IAddNewVersionDialogPresenterService addNewVersionDialogPresenterService, IVersionControlSyncQueuePresenterService versionControlSyncQueuePresenterService, IVersionControlSettingsProvider versionControlSettingsProvider )
		{
			mCancellationTokenSource = new CancellationTokenSource ();
			mCancellation = mCancellationTokenSource.Token;

			VersionControlSystem = versionControlSystem;
			AddNewVersionDialogPresenterService = addNewVersionDialogPresenterService;
			VersionControlSyncQueuePresenterService = versionControlSyncQueuePresenterService;
			VersionControlSettingsProvider = versionControlSettingsProvider;

			SelectedVariants = new ObservableCollectionEx<VariantViewModel> ();

			mVersions = new ObservableCollectionEx<VersionViewModel> ();
			mVersionsViewModel = new ListCollectionView ( mVersions );

			mVariants = new ObservableCollectionEx<VariantViewModel> ();
			mVariantsCollectionView = new ListCollectionView ( mVariants );
			// Descending order by the comparer, so GetItemAt(0) in SelectFirstVariant is the first
			// row after sorting.
			mVariantsCollectionView.CustomSort = OrderableComparerByDescending.Instance;

			// Version commands act on the window's single version, variant commands on SelectedVariants.
			VersionCommands = new ViewModelCommand[]
			{
				new VersionVariants.ViewActivityCommand ( this ),
				new VersionVariants.ViewWorkflowsCommand ( this )
			};
			VariantCommands = new ViewModelCommand[]
			{
				new VersionVariants.ReviewVariantCommand ( this ),
				new VersionVariants.AddVariantAsNewVersionCommand ( this ),
				new VersionVariants.RemoveVariantCommand ( this )
			};
			HeaderCommandGroups = new ViewModelCommandGroup[]
			{
				new ViewModelCommandGroup ( new OpenSyncQueueCommand ( this, VersionControlSyncQueuePresenterService ) )
			};
			// Covers the version, variant and header-group commands; OnDispose unhooks the same
			// three sets.
			foreach ( IViewModelCommand command in VersionCommands.Concat ( VariantCommands ).Concat ( HeaderCommandGroups.SelectMany ( g => g.Commands ) ) )
			{
				command.CommandExecuted += OnCommandExecutedEventHandler;
			}

			SelectedVariants.CollectionChanged += OnSelectedVariantsCollectionChangedEventHandler;
			VersionControlSystem.ActionFinished += OnVersionControlSystemActionFinishedEventHandler;
			AddNewVersionDialogPresenterService.DialogOpened += OnAddNewVersionDialogPresenterServiceDialogOpenedEventHandler;
			AddNewVersionDialogPresenterService.DialogClosed += OnAddNewVersionDialogPresenterServiceDialogClosedEventHandler;

			// Handed back to the provider in OnDispose.
			WindowSettings = VersionControlSettingsProvider.VersionVariantsWindowSettings;

			// Unregistered in OnDispose, or the bus would keep this instance alive.
			MessageBus.RegisterEventHandler<RevisionReviewModeEntered> ( OnRevisionReviewModeEnteredDomainEventHandler );
		}

		#endregion

		#region public functions

		/// <summary>
		/// async void, so callers cannot await it. Cancellation is swallowed silently, and other
		/// exceptions are logged on a pool thread without being rethrown. IsLoading is set before
		/// waiting for the lock and cleared in finally on every outcome.
		/// </summary>
		public async void Initialize( ShowVersionVariantsOptions options )
		{
			try
			{
				IsLoading = true;

				// Must precede CrateViewModel, which hands Item to every row it creates.
				Item = options.Item;

				// acquire lock to prevent mutliple concurrent operations on the same content
				using ( await mOperationsLock.AcquireLockAsync ( mCancellation ) )
				{
					IEnumerable<IVersionVariant> variants = await VersionControlSystem.GetVersionVariantsAsync(options.VersionDetails, this.mCancellation);
					this.VersionViewModel = new VersionInVariantsViewViewModel ( ItemTypeSystem, WorkflowsContainer, DispatcherService, PreviewsGenerator, FolderBrowserDialog, VersionControlSystem, VideoPlayerPresenterService, LightboxPresenterService, ModelsVisualizerPresenterService, options.Item, options.VersionDetails, options.Version, mCancellation );
					// Item and version details come from the options, so a second Initialize call
					// would add a second version row.
					this.mVersions.Add(this.VersionViewModel);

					foreach ( IVersionVariant variant in variants )
					{
						mVariants.Add ( CrateViewModel ( variant ) );
					}
					// Setting IsSelected goes through the row's PropertyChanged handler, which
					// adds it to SelectedVariants and refreshes the variant commands; an empty
					// list selects nothing.
					SelectFirstVariant ();

					RefreshCommands ();
				}
			}
			catch ( OperationCanceledException )
			{ }
			catch ( Exception ex )
			{
				// The log call runs on a pool thread; the method returns after finally without
				// waiting for it.
				Task.Run ( () =>
				{
					Log.Error ( ex, "Error while loading variants" );
				} );
			}
			finally
			{
				IsLoading = false;
			}
		}

		/// <param name="variants">Variants to remove from storage</param>
		internal async Task RemoveVariantsAsync ( IEnumerable<VariantViewModel> variants )
		{
			// If the user declines, nothing changes and IsLoading is never touched.
			await this.mRefreshGuard.ActivateForAsync ( async ( ) =>
			{
				if ( await AskUserToRemoveVariansAsync () )
				{
					IsLoading = true;
					try
					{
						// mark all viewmodels as removing
						foreach ( VariantViewModel v in variants )
						{
							// Every row is flagged before the first await, so all of them show the
							// removing state while they are removed one at a time.
							v.IsRemovingVariant = true;
						}

						// remove viewmodels from UI
						foreach ( VariantViewModel vm in variants )
						{
							// Sequential; if one RemoveAsync throws, later rows are skipped,
							// finally clears every flag, and the exception reaches the caller.
							await vm.RemoveAsync ();
						}
						// Not awaited: the reload waits for mOperationsLock and completes on its
						// own after this method has moved on.
						RefreshVariants ();
					}
					finally
					{
						IsLoading = false;
						foreach ( VariantViewModel v in variants )
						{
							v.IsRemovingVariant = false;
						}
					}
				}
			} );
		}



		/// <summary>
		/// Returns true without asking when confirmation is turned off in the user interaction
		/// settings. Otherwise only a Yes answer confirms.
		/// </summary>
		async Task<bool> AskUserToRemoveVariansAsync ()
		{
			VersionControlUserInteractionSettings settings = SettingsManager.GetVersionControlUserInteractionSettigs ();
			if ( settings.AskUserForConfirmationWhenRemovingVariant )
			{
				MessageDialogResult result = await MessageDialog.ShowQuestionWithWarningAndDontShowAgainAsync (
					"This will permanently remove all content of this variant.\nThere’s no undo!",
					"Remove",
					"Cancel" );

				// The dialog's Flag turns confirmation off for later calls even when this answer
				// is Cancel; a failure to save the setting is ignored and does not change the
				// result.
				if ( result.Flag )
				{
					settings.AskUserForConfirmationWhenRemovingVariant = false;
					try
					{
						SettingsManager.SetVersionControlUserInteractionSettigs ( settings );
					}
					catch ( Exception )
					{
					}
				}

				return result == MessageDialogResult.Yes;
			}
			else
			{
				return true;
			}
		}

		#endregion

		#region private functions
		/// <summary>
		/// Runs on IsLoading changes and after every executed command.
		/// </summary>
		void RefreshCommands ()
		{
			RefreshVersionCommands ();
			RefreshVariantCommands ();
			RefreshHeaderCommands ();
		}

		void RefreshHeaderCommands ()
		{
			foreach ( ViewModelCommandGroup commandGroup in HeaderCommandGroups )
			{
				commandGroup.RefreshProperties ();
			}
		}

		void RefreshVariantCommands ()
		{
			foreach ( ViewModelCommand command in VariantCommands )
			{
				command.RefreshProperties ();
			}
		}

		void RefreshVersionCommands ()
		{
			foreach ( ViewModelCommand command in VersionCommands )
			{
				command.RefreshProperties ();
			}
		}

		/// <summary>
		/// Reconciles rows with storage by variant ID. Example: rows A, B, C and stored B, C, D
		/// give: A removed, D created and added, B and C kept unchanged along with their selection.
		/// async void, so errors are only logged; when no variants remain, the window asks to
		/// close.
		/// </summary>
		async void RefreshVariants ()
		{
			IsLoading = true;
			try
			{
				using ( await mOperationsLock.AcquireLockAsync ( mCancellation ) )
				{
					IEnumerable<IVersionVariant> variants = await VersionControlSystem.GetVersionVariantsAsync ( this.VersionViewModel.VersionDetails , mCancellation );
					// Every row starts as a removal candidate; each one matched to a stored
					// variant is struck out below.
					HashSet<VariantViewModel> viewmodelsToRemove = mVariants.ToHashSet ();
					foreach ( IVersionVariant variant in variants )
					{
						VariantViewModel vm = mVariants.FirstOrDefault ( v => v.Variant.ID == variant.ID );
						if ( vm == null )
						{
							vm = CrateViewModel ( variant );
							mVariants.Add ( vm );
						}
						viewmodelsToRemove.Remove ( vm );
					}

					foreach ( VariantViewModel vm in viewmodelsToRemove )
					{
						RemoveVM ( vm );
					}

					VersionViewModel.Refresh ();

					// The check follows the removals above, so removing the last variant closes
					// the window.
					if ( mVariants.Count == 0 )
					{
						RaiseCloseRequest ();
					}
				}
			}
			catch ( OperationCanceledException )
			{
			}
			catch ( Exception ex )
			{
				Task.Run ( () =>
				{
					Log.Error ( ex, "Error while refreshing version" );
				} );
			}
			finally
			{
				IsLoading = false;
			}
		}

		/// <summary>
		/// Unhooks before removal so taking the row out does not call back into this view model,
		/// then disposes it. Only rows created by CrateViewModel and subscribed there should pass
		/// through here.
		/// </summary>
		private void RemoveVM ( VariantViewModel vm )
		{
			vm.PropertyChanged -= OnVariantViewModelPropertyChangedEventHandler;

			// The handler is what takes a row out of SelectedVariants, so a removed row leaves it here.
			SelectedVariants.Remove ( vm );
			mVariants.Remove ( vm );
			vm.Dispose ();
		}

		private void SelectFirstVariant ()
		{
			if ( mVariantsCollectionView.Count > 0 )
			{
				( (VariantViewModel)mVariantsCollectionView.GetItemAt ( 0 ) ).IsSelected = true;
			}
		}

		/// <summary>
		/// Each row gets the shared cancellation token and the selection handler; RemoveVM or
		/// OnDispose must later unhook that handler.
		/// </summary>
		private VariantViewModel CrateViewModel ( IVersionVariant variant )
		{
			VariantViewModel viewModel = new VariantViewModel (
				ItemTypeSystem ,
				DispatcherService ,
				PreviewsGenerator ,
				FolderBrowserDialog ,
				VersionControlSystem ,
				LightboxPresenterService ,
				VideoPlayerPresenterService ,
				ModelsVisualizerPresenterService ,
				Item ,
				variant ,
				mCancellation );
			viewModel.PropertyChanged += OnVariantViewModelPropertyChangedEventHandler;
			return viewModel;
		}
		#endregion

		#region event handlers
		/// <summary>
		/// Subscribed in the constructor for every command, header-group commands included.
		/// </summary>
		private void OnCommandExecutedEventHandler( object sender , EventArgs e )
		{
			// Some commands depend on others, to simplify proper command refresh each executed command refreshes all commands
			RefreshCommands ();
		}

		private void OnRevisionReviewModeEnteredDomainEventHandler( RevisionReviewModeEntered evnt )
		{
			// The bus event closes this window whichever revision entered review mode; the close
			// is posted to the dispatcher rather than raised in the bus callback.
			DispatcherService.BeginInvoke ( ( ) =>
			{
				this.RaiseCloseRequest ();
			} );
		}

		private void OnVersionControlSystemActionFinishedEventHandler(object sender, SingleValueEventArgs<IVersionControlItemAction> e )
		{
			IVersionControlItemAction action = e.Value;
			// Added variants only count when they belong to this item (reference equality), while
			// any RemoveVariant action triggers a refresh whatever its item.
			if ( ( ReferenceEquals ( action.Item , this.Item ) && action.Type == VersionControlActionType.AddNewVariant ) ||
				action.Type == VersionControlActionType.RemoveVariant )
			{
				this.mRefreshGuard.Guard ( () =>
				{
					// The refresh is posted to the dispatcher instead of running inside the event
					// callback.
					DispatcherService.BeginInvoke ( ( ) =>
					{
						RefreshVariants ();
					} );
				} );
			}
		}

		/// <summary>
		/// The window stays hidden while the add-new-version dialog is open and comes back when the
		/// dialog closes.
		/// </summary>
		private void OnAddNewVersionDialogPresenterServiceDialogOpenedEventHandler(object sender, EventArgs e)
		{
			HideWindow ();
		}
		
		private void OnAddNewVersionDialogPresenterServiceDialogClosedEventHandler(object sender, EventArgs e)
		{
			ShowWindow ();
		}

		private void OnVariantViewModelPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
		{
			// Only IsSelected matters here; other row property changes are ignored.
			if ( e.PropertyName == nameof ( VariantViewModel.IsSelected ) )
			{
				VariantViewModel vm = (VariantViewModel)sender;
				if ( vm.IsSelected )
				{
					SelectedVariants.Add ( vm );
				}
				else
				{
					SelectedVariants.Remove ( vm );
				}
			}

		}

		private void OnSelectedVariantsCollectionChangedEventHandler(object sender , NotifyCollectionChangedEventArgs e)
		{
			// IsSelected property value affects commands behavior so refresh on every change
			RefreshVariantCommands ();
		}
		#endregion

		#region disposing
		/// <summary>
		/// Unhooks external events and the bus first, then cancels the token so fetches and lock
		/// waits that observe it end, and only then disposes commands and rows.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();
			
			this.SelectedVariants.CollectionChanged -= OnSelectedVariantsCollectionChangedEventHandler;
			
			VersionControlSystem.ActionFinished -= OnVersionControlSystemActionFinishedEventHandler;
			
			AddNewVersionDialogPresenterService.DialogOpened -= this.OnAddNewVersionDialogPresenterServiceDialogOpenedEventHandler;
			AddNewVersionDialogPresenterService.DialogClosed -= this.OnAddNewVersionDialogPresenterServiceDialogClosedEventHandler;

			MessageBus.UnregisterEventHandler<RevisionReviewModeEntered> ( OnRevisionReviewModeEnteredDomainEventHandler );

			mCancellationTokenSource.Cancel();
			mCancellationTokenSource.Dispose();

			foreach ( ViewModelCommand command in VersionCommands )
			{
				command.CommandExecuted -= OnCommandExecutedEventHandler;
				command.Dispose();
			}

			foreach ( ViewModelCommandGroup commandGroup in HeaderCommandGroups )
			{
				foreach ( IViewModelCommand command in commandGroup.Commands )
				{
					command.CommandExecuted -= OnCommandExecutedEventHandler;
				}
				commandGroup.Dispose();
			}

			foreach ( ViewModelCommand command in VariantCommands )
			{
				command.CommandExecuted -= OnCommandExecutedEventHandler;
				command.Dispose();
			}

			foreach ( VersionViewModel vvm in mVersions )
			{
				vvm.Dispose ();
			}

			foreach ( VariantViewModel vm in mVariants )
			{
				vm.PropertyChanged -= OnVariantViewModelPropertyChangedEventHandler;
				vm.Dispose ();
			}
			// Rows are disposed above, then the list is emptied so bindings see no disposed rows.
			mVariants.Clear ();

			// Hands the settings object back, including any changes the window made to it.
			VersionControlSettingsProvider.VersionVariantsWindowSettings = WindowSettings;
		}
		#endregion
	}
}
