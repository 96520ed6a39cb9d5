/*
 * Shows the Revit family types found in one selected .rfa asset. A session starts a load only when
 * the families manager is available and a single .rfa item is selected. The load asks the manager
 * for family types asynchronously, adds one view model per family at dispatcher idle time, selects
 * the first one and then starts loading thumbnails. Family items report selection changes through
 * IsSelectedChanged, and the tab broadcasts them as selected or deselected messages on the
 * MessageBus. A load shares one cancellation token source with later loads until
 * CancelCurrentOperation cancels it; that happens on session end, on a forced refresh and when the
 * manager becomes unavailable.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using sybelio.Collections;
using sybelio.Diagnostics;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System.Threading.Tasks;
using System.Windows.Data;
using System;
using sybelio;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class RevitFamiliesTabViewModel : PreviewsPanelTabViewModel, IPreviewsPanelRevitFamiliesTabViewModel, IContextMenuSupportingViewModel
	{
		/// <summary>
		/// Delay in seconds passed to the DelayedLoadingIndicatorHelper, which sets IsLoading
		/// through the callback given in the constructor.
		/// </summary>
		const double cLoadingDelayInSeconds = 0.5;

		internal IRevitService RevitService { get; set; }
		internal IRevitFamiliesManager RevitFamiliesManager { get; private set; }
		internal IMultiButtonDialog MultiButtonDialog { get; private set; }
		internal IPopupNotificationsQueue PopupNotificationsQueue { get; private set; }
		internal ILoadingDialogPresenterService LoadingDialogPresenterService { get; private set; }
		private readonly IDispatcherService mDispatcherService;
		private readonly DelayedLoadingIndicatorHelper mLoadingHelper;

		/// <summary>
		/// Families in the order they were selected; the last entry counts as the current
		/// selection, and only that entry is named in selected or deselected messages.
		/// </summary>
		private readonly List<RevitFamilyViewModel> mSelectedFamilies;
		/// <summary>
		/// Null when no load is pending; GetOrCreateCancellation creates it on demand, and later
		/// loads reuse it until CancelCurrentOperation cancels, disposes and nulls it.
		/// </summary>
		private CancellationTokenSource mTokenSource;
		/// <summary>
		/// Local copy of the manager's availability, read in Initialize and updated on the
		/// dispatcher by the availability handler; IsAvailableFor checks it.
		/// </summary>
		private bool mIsAvailable;
		private double mThumbWidth;

		internal IBaseItem CurrentAsset { get; private set; }
		internal IReadOnlyList<RevitFamilyViewModel> SelectedFamilies { get { return mSelectedFamilies; } }

		protected override string IconID
		{
			get { return "RevitFamilyTypesIconGeometry"; }
		}

		public override string ToolTip
		{
			get { return "Revit Family Types Preview"; }
		}

		#region View Model Public Properties

		public double ThumbWidth
		{
			get { return mThumbWidth; }
			set
			{
				// Close values count as equal, so tiny floating-point differences raise no
				// PropertyChanged.
				if( DoubleUtil.AreClose( mThumbWidth, value ) )
					return;

				mThumbWidth = value;
				OnPropertyChanged( "ThumbWidth" );
			}
		}

		/// <summary>
		/// Bounds offered to the view; the ThumbWidth setter does not clamp to them, and the
		/// default of 170 lies between them.
		/// </summary>
		public double MinThumbWidth { get { return 102.0; } }
		public double MaxThumbWidth { get { return 256.0; } }

		private readonly ObservableCollectionEx<RevitFamilyViewModel> mFamilies;
		public ICollectionView Families { get { return mFamiliesCollectionView; } }
		private ListCollectionView mFamiliesCollectionView;

		internal IEnumerable<RevitFamilyViewModel> FamiliesInternal { get { return mFamilies; } }

		ICommonContextMenuViewModel IContextMenuSupportingViewModel.ContextMenuViewModel => ContextMenuViewModel;

		public RevitFamiliesTabContextMenuViewModel ContextMenuViewModel
		{
			get { if( mContextMenuViewModel == null ) mContextMenuViewModel = new RevitFamiliesTabContextMenuViewModel( this ); return mContextMenuViewModel; }
		}
		private RevitFamiliesTabContextMenuViewModel mContextMenuViewModel;

		public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

		#endregion

		#region Public API

		public RevitFamiliesTabViewModel( IRevitService revitService, ICurrentStateService stateService, IDispatcherService dispatcherService, IMultiButtonDialog multiButtonDialog, IRevitFamiliesManager revitFamiliesManager, IPopupNotificationsQueue popupNotificationsQueue, ILoadingDialogPresenterService loadingDialogPresenterService )
			: base( stateService )
		{
			RevitService = revitService;
			mDispatcherService = dispatcherService;
			RevitFamiliesManager = revitFamiliesManager;
			MultiButtonDialog = multiButtonDialog;
			PopupNotificationsQueue = popupNotificationsQueue;
			LoadingDialogPresenterService = loadingDialogPresenterService;
			mSelectedFamilies = new List<RevitFamilyViewModel>();
			mFamilies = new ObservableCollectionEx<RevitFamilyViewModel>();
			mFamiliesCollectionView = new ListCollectionView( mFamilies );
			mThumbWidth = 170;
			FriendlyStateViewModel = new FriendlyStateViewModel();
			// The helper drives the tab's IsLoading through this callback.
			mLoadingHelper = new DelayedLoadingIndicatorHelper( cLoadingDelayInSeconds, isLoading => IsLoading = isLoading );
		}

		public override PreviewsPanelInitResult Initialize()
		{
			// Must run before any availability change can be seen, since mIsAvailable is only set
			// here and in the handler.
			RevitFamiliesManager.AvailabilityChanged += OnRevitFilesManagerAvailabilityChangedEventHandler;
			mIsAvailable = RevitFamiliesManager.IsAvailable;
			return PreviewsPanelInitResult.Keep;
		}

		protected override TabViewModelStatus GetStatusForSelection( ItemsSelectionSnapshot selectionSnapshot )
		{
			if( IsAvailableFor( selectionSnapshot ) == true )
				return TabViewModelStatus.WithRelevance( 30 );
			else
				return TabViewModelStatus.NotAvailabe;
		}

		protected override void OnStartSession( ItemsSelectionSnapshot selectionSnapshot )
		{
			if( IsAvailableFor( selectionSnapshot ) == false )
				return;

			var selectedItem = selectionSnapshot.FirstSelectedItem;
			if( CanShowAsset( selectedItem ) == true )
				LoadFamiliesFromAsset( selectedItem );
		}

		protected override void OnEndSession()
		{
			base.OnEndSession();

			CancelCurrentOperation();
			CurrentAsset = null;
		}

		/// <summary>
		/// Called by RevitFamilyViewModel after its IsSelected value changes. Selecting appends the
		/// item and broadcasts it. Deselecting the current (last) item broadcasts the new last one.
		/// Example: with [A, B, C], deselecting C leaves [A, B] and sends "selected B"; deselecting
		/// A leaves [B, C] and sends nothing.
		/// </summary>
		internal void IsSelectedChanged( RevitFamilyViewModel familyVM )
		{
			if( familyVM.IsSelected == true )
			{
				mSelectedFamilies.Add( familyVM );
				SendFamilySelectedMessage( familyVM );
			}
			else
			{
				// With a single entry, the selection becomes empty, so a deselected message goes
				// out instead of a selected one.
				if( mSelectedFamilies.Count == 1 )
				{
					mSelectedFamilies.Remove( familyVM );
					SendFamilyDeselectedMessage( familyVM );
				}
				else
				{
					var isRemovingCurrentSelection = ReferenceEquals( mSelectedFamilies.Last(), familyVM );

					mSelectedFamilies.Remove( familyVM );

					if( isRemovingCurrentSelection == true )
					{
						SendFamilySelectedMessage( mSelectedFamilies.Last() );
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when no asset has been loaded; otherwise it drops the current families and
		/// reloads while bypassing the service cache.
		/// </summary>
		internal void ForceRefreshView()
		{
			if( CurrentAsset != null )
			{
				CancelCurrentOperation();
				FriendlyStateViewModel.Hide();
				ClearFamilies();
				LoadFamiliesFromAsset( CurrentAsset, ignoreCache: true );
			}
		}

		#endregion

		#region Implementation

		private bool CanShowAsset( IBaseItem item )
		{
			return item.IsRFAFile();
		}

		private void CancelCurrentOperation()
		{
			if( mTokenSource != null )
			{
				// Cleared here because the finally block of a cancelled load skips
				// mLoadingHelper.Stop.
				IsLoading = false;
				mTokenSource.Cancel();
				mTokenSource.Dispose();
				mTokenSource = null;
			}
			// Runs even when no token source exists, so an indicator started without a pending
			// load is still stopped.
			mLoadingHelper.Stop();
			FriendlyStateViewModel.Hide();
			ClearFamilies();
		}

		private CancellationToken GetOrCreateCancellation()
		{
			if( mTokenSource == null )
				mTokenSource = new CancellationTokenSource();
			return mTokenSource.Token;
		}

		/// <summary>
		/// Reloads through the cache after the manager becomes available again, and shows the tab
		/// if it was hidden.
		/// </summary>
		private void RefreshFamiliesForCurrentAsset()
		{
			if( CurrentAsset == null )
				return;

			LoadFamiliesFromAsset( CurrentAsset );

			if( IsAvailable == false )
			{
				ShowMe();
			}
		}

		private void ClearFamilies()
		{
			// Runs before disposal so that the deselected message is built from a view model that
			// is still alive.
			ClearSelection();

			foreach( var familyVM in mFamilies )
				familyVM.Dispose();

			mFamilies.Clear();
		}

		private void ClearSelection()
		{
			// Only the current (last) selection is announced as deselected.
			if( mSelectedFamilies.Any() == true )
				SendFamilyDeselectedMessage( mSelectedFamilies.Last() );

			mSelectedFamilies.Clear();
		}

		private bool IsAvailableFor( ItemsSelectionSnapshot selectionSnapshot )
		{
			return mIsAvailable == true && selectionSnapshot.HasSignleSelectedItemOnly && CanShowAsset( selectionSnapshot.FirstSelectedItem );
		}

		/// <summary>
		/// Sets CurrentAsset before any await, so ForceRefreshView and
		/// RefreshFamiliesForCurrentAsset can reload this asset even if the load is cancelled.
		/// </summary>
		async void LoadFamiliesFromAsset( IBaseItem asset, bool ignoreCache = false )
		{
			CurrentAsset = asset;

			var cancellation = GetOrCreateCancellation();

			mLoadingHelper.Start();
			try
			{
				var cachingOptions = ignoreCache == true ? ServiceCachingOptions.IgnoreCache : ServiceCachingOptions.None;
				var result = await RevitFamiliesManager.GetFamilyTypesAsync( asset.FilePath, ServiceMode.Normal, cachingOptions, cancellation );

				// A load cancelled while awaiting returns here without touching mFamilies.
				if( cancellation.IsCancellationRequested == true )
					return;

				await ProcessResultAsync( asset, result, ignoreCache, cancellation );
			}
			//no further actions
			catch( OperationCanceledException ) { }
			catch( Exception ex )
			{
				// The error is logged on a thread-pool task.
				Task.Run( () => Log.Error( ex, "Error while loading previews" ) );

				// A failure after cancellation is not shown to the user.
				if( cancellation.IsCancellationRequested == false )
					FriendlyStateViewModel.Show( "MessageDialogErrorIconGeometry", "Sorry... something went wrong" );
			}
			finally
			{
				// A cancelled load leaves the indicator alone, because by then
				// CancelCurrentOperation has already stopped it and a newer load may have started
				// it again.
				if( cancellation.IsCancellationRequested == false )
					mLoadingHelper.Stop();
			}
		}

		async Task ProcessResultAsync( IBaseItem asset, GetRevitFamilyTypesResult result, bool ignoreCache, CancellationToken cancellation )
		{
			if( result.IsSuccessful == true )
			{
				var families = result.Families;
				// A successful result with no families adds nothing, shows no friendly state and
				// leaves the tab's visibility unchanged.
				if( families.Any() == true )
				{
					if( IsAvailable == false )
						ShowMe();

					foreach( var familyData in families )
					{
						// Each family is added in a separate idle-time dispatcher call that
						// receives the load's cancellation token.
						await mDispatcherService.OnSystemIdleAsync( () => mFamilies.Add( RevitFamilyViewModel.FromFamilyData( this, asset, familyData ) ), cancellation );
					}

					// Selecting the first family goes through IsSelectedChanged, which sends a
					// selected message for it.
					mFamilies.First().IsSelected = true;

					LoadPreviewThumbnails( ignoreCache, cancellation );
				}
			}
			else
				HandleLoadFamiliesFailed( result );
		}

		void LoadPreviewThumbnails( bool ignoreCache, CancellationToken cancellation )
		{
			// Thumbnail loading receives CurrentAsset, the live family collection and the same
			// token, so it belongs to this load.
			var loadAction = new LoadFamilyTypePreviewThumbnailsAction( mDispatcherService, RevitFamiliesManager, new LoadFamilyTypePreviewsThumbnailsActionParams( CurrentAsset, ignoreCache, cancellation, mFamilies ) );
			loadAction.Execute();
		}

		/// <summary>
		/// ServiceNotAvailable and any other failure that carries an error both show the error's
		/// message; a failure without an error shows a generic text.
		/// </summary>
		private void HandleLoadFamiliesFailed( GetRevitFamilyTypesResult result )
		{
			if( result.ActionStatus == RevitFileActionStatus.ServiceNotAvailable )
			{
				FriendlyStateViewModel.Show( "MessageDialogErrorIconGeometry", result.Error.Message );
			}
			else if( result.Error != null )
			{
				FriendlyStateViewModel.Show( "MessageDialogErrorIconGeometry", result.Error.Message );
			}
			else
			{
				FriendlyStateViewModel.Show( "MessageDialogErrorIconGeometry", "Sorry... something went wrong" );
			}
		}

		private void SendFamilySelectedMessage( RevitFamilyViewModel familyVM )
		{
			MessageBus.SendMessage( new RevitFamilySelectedMessage( familyVM.FamilyData ) );
		}

		private void SendFamilyDeselectedMessage( RevitFamilyViewModel familyVM )
		{
			MessageBus.SendMessage( new RevitFamilyDeselectedMessage( familyVM.FamilyData ) );
		}

		/// <summary>
		/// The event's thread is not assumed, so the state changes are posted to the dispatcher.
		/// </summary>
		private void OnRevitFilesManagerAvailabilityChangedEventHandler( object sender, EventArgs e )
		{
			if( RevitFamiliesManager.IsAvailable == true )
			{
				mDispatcherService.SendWorkAsync( () =>
				{
					mIsAvailable = true;

					if( CurrentAsset != null )
					{
						FriendlyStateViewModel.Hide();

						// Checked again because availability may change between the event and the
						// time the dispatcher runs this work.
						if( RevitFamiliesManager.IsAvailable == true )
							RefreshFamiliesForCurrentAsset();
					}
				}, System.Windows.Threading.DispatcherPriority.Normal );
			}
			else
			{
				mDispatcherService.SendWorkAsync( () =>
				{
					mIsAvailable = false;

					// Cancels any load, clears the families and selection, and hides the tab.
					CancelCurrentOperation();

					HideMe();
				}, System.Windows.Threading.DispatcherPriority.Normal );
			}
		}

		#endregion

	}
}
