/*
 * Shows web products as a sorted, filtered list and keeps the list's selection in step with the
 * current state service. InitializeCollectionAsync cancels any running supply, takes an async
 * lock, clears the list and fills it from the products manager in normal or search mode.
 * WebProductsFilter (category and starred flag) and WebProductsComparer (relevance or name) decide
 * what the list view shows and in what order. Selection moves both ways between this view model
 * and the state service, and two one-shot flags stop each side from echoing the other's change
 * back. Account, state-service, settings and messenger events decide when the list is reloaded,
 * refiltered or reselected.
 */
#region Auto-generated `using` directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using sybelio.Linq;
using sybelio.Presentation.WPF.Commands;
using Connecter.Composition;
using Connecter.Input;
using Connecter.Messaging;
using Connecter.Components.Lightbox;
using Connecter.Model;
using Connecter.Model.Web;
using Connecter.Model.WebProducts.DC;
using Connecter.Threading;
using Interfaces = Connecter.Model.BusinessObjects;
using sybelio;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using System.ComponentModel.Composition;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

#endregion
	


namespace Connecter.ViewModels
{
    /// <summary>
    /// Created once and shared by everyone who imports it. The constructor subscribes to all
    /// outside events, and the first load starts when the account manager raises Initialized.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ExportViewModel("WebProductsViewModel")]
    internal class WebProductsViewModel : BaseViewModel, IWebProductsViewModel
    {
        #region WebProductsComparer class

        /// <summary>
        /// Used as the collection view's CustomSort. It only orders items; the filter alone decides
        /// which items are shown.
        /// </summary>
        internal class WebProductsComparer : IComparer
        {
            /// <summary>
            /// Set from OnIsInSearchModeChanged. InitializeCollectionAsync sets search mode before
            /// it adds items, so each new item is sorted by the right key.
            /// </summary>
            internal Boolean IsInSearchMode { get; set; }

            internal WebProductsComparer() { }

            /// <summary>
            /// Both arguments are cast to WebProductViewModel, so any other item type throws
            /// InvalidCastException. In search mode a higher SearchRelevance sorts first: x=0.5 and
            /// y=0.8 gives a difference of 0.3, so the result is 1 and x goes after y. Differences
            /// that DoubleUtil treats as zero return 0. Otherwise names are compared without regard
            /// to case.
            /// </summary>
            public Int32 Compare(Object x, Object y)
            {
                WebProductViewModel productvm1 = (WebProductViewModel)x,
                                    productvm2 = (WebProductViewModel)y;
                Int32 retValue = 0;
                if (IsInSearchMode)
                {
                    Single diffRelevances = productvm2.SearchRelevance - productvm1.SearchRelevance;
                    if (!DoubleUtil.IsZero(diffRelevances))
                    {
                        retValue = diffRelevances > 0 ? 1 : -1;
                    }
                }
                else
                {
                    retValue = String.Compare(productvm1.Name, productvm2.Name, true);
                }
                return retValue;
            }
        }

        #endregion


        #region Fields

        private readonly IDCWebAccountManager mDCWebAccountManager;
        private readonly IDCWebProductsManager mDCWebProductsManager;
        private readonly IDCWebProductsUpdatesManager mDCWebProductsUpdatesManager;
        private readonly IWebProductPreviewsManager mPreviewsManager;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly ISettingsManager mSettingsManager;
        private readonly IMessageMediator mMessanger;
        private readonly ILightboxPresenterService mLightboxPresenterService;
        private readonly IMessageDialog mMessageDialog;
        private readonly IDragDropDataObjectManager mDragDropDataObjectManager;

        /// <summary>
        /// Shared with the collection view, so changing its mode takes effect on the next sort or
        /// refresh.
        /// </summary>
        private WebProductsComparer mWebProductsComparer;
        /// <summary>
        /// Token source of the supply call now running. It is null when no supply is running and is
        /// cleared by CancelSupply and by the finally block of the load.
        /// </summary>
        private CancellationTokenSource mProductsSupplyCTS;
        /// <summary>
        /// Makes loads run one after another, so one load never clears the collection while another
        /// is filling it.
        /// </summary>
        private readonly AsyncLock mWebProductsSupplyLock;
        /// <summary>
        /// Category filter key: -1 lets every product pass, -2 keeps only sample products, and any
        /// other value is passed to IsFromCategory.
        /// </summary>
        private Int64 mCurrentWebCategoryID;
        /// <summary>
        /// One-shot flag, set when this class selects an item to match the state service, so
        /// OnSelectedWebProductChanged doesn't write that selection back.
        /// </summary>
        private Boolean mIgnoreNextProductSelection;
        /// <summary>
        /// One-shot flag, set before this class writes to the state service, so the
        /// SelectedWebProductChanged event that follows is ignored.
        /// </summary>
        private Boolean mIgnoreNextStateServiceEvent;

        protected readonly System.Collections.ObjectModel.ObservableCollection<WebProductViewModel> mWebProducts;
        protected readonly ListCollectionView mWebProductsCollectionView;

        #endregion


        #region Properties

        internal IMessageMediator MessageMediator
        {
            get { return mMessanger; }
        }

        internal ICurrentStateService CurrentStateService
        {
            get { return mCurrentStateService; }
        }

        internal IDCWebProductsManager DCWebProductsManager
        {
            get { return mDCWebProductsManager; }
        }

        internal IWebProductPreviewsManager ProductPreviewsManager
        {
            get { return mPreviewsManager; }
        }

        internal IDragDropDataObjectManager DragDropDataObjectManager
        {
            get { return mDragDropDataObjectManager; }
        }

        public Boolean IsMouseOver { get; set; }

        private DelegateCommand mShowAllCommand;

        public ICommand ShowAllCommand
        {
            get { return mShowAllCommand; }
        }

        /// <summary>
        /// The extra OnPropertyChanged raises the notification even when the flag was already
        /// false, because the setter returns early when the value doesn't change.
        /// </summary>
        private void ShowAllAction()
        {
            ShowOnlyStarredWebProducts = false;
            OnPropertyChanged("ShowOnlyStarredWebProducts");
        }

        private bool CanShowAll()
        {
            return true;
        }

        private WebProductViewModel mSelectedWebProduct;

        public WebProductViewModel SelectedWebProduct
        {
            get { return mSelectedWebProduct; }
            set
            {
                // Object.Equals also handles null on either side, so clearing an empty selection
                // does nothing.
                if (Object.Equals(mSelectedWebProduct, value)) return;
                WebProductViewModel oldValue = mSelectedWebProduct;
                mSelectedWebProduct = value;
                OnPropertyChanged("SelectedWebProduct");
                OnSelectedWebProductChanged(oldValue, value);
            }
        }

        /// <summary>
        /// Pushes a selection made in the list to the state service, unless the change came from
        /// the state service itself.
        /// </summary>
        private void OnSelectedWebProductChanged(WebProductViewModel oldValue, WebProductViewModel newValue)
        {
            if (mIgnoreNextProductSelection)
            {
                mIgnoreNextProductSelection = false;
                return;
            }
            // The view clears its selection when the selected item is filtered out. In that case
            // the state service keeps its product, so RestorePreviousSelection can select it again
            // when the filter lets it through.
            if (newValue == null && !mWebProductsCollectionView.PassesFilter(oldValue)) return;
            mIgnoreNextStateServiceEvent = true;
            if (newValue != null)         
                mCurrentStateService.SelectedWebProduct = newValue.WebProduct;
            else            
                mCurrentStateService.SelectedWebProduct = null;
        }


        public ICollectionView WebProducts
        {
            get { return mWebProductsCollectionView; }
        }

        private Boolean mIsInSearchMode;

        public Boolean IsInSearchMode
        {
            get { return mIsInSearchMode; }
            private set
            {
                if (mIsInSearchMode == value) return;
                mIsInSearchMode = value;
                OnPropertyChanged("IsInSearchMode");
                OnIsInSearchModeChanged(value);
            }
        }

        /// <summary>
        /// Updates the command's can-execute state and switches the comparer between relevance and
        /// name order.
        /// </summary>
        private void OnIsInSearchModeChanged(Boolean newVal)
        {
            mExitSearchModeCommand.RaiseCanExecuteChanged();
            mWebProductsComparer.IsInSearchMode = newVal;
        }

        private Boolean mIsLoading;

        public Boolean IsLoading
        {
            get { return mIsLoading; }
            private set
            {
                if (mIsLoading == value) return;
                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        private Boolean mIsDownloadingWebProducts;

        public Boolean IsDownloadingWebProducts
        {
            get { return mIsDownloadingWebProducts; }
            private set
            {
                if (mIsDownloadingWebProducts == value) return;
                mIsDownloadingWebProducts = value;
                OnPropertyChanged("IsDownloadingWebProducts");
            }
        }

        private String mSearchString;

        public String SearchString
        {
            get { return mSearchString; }
            private set 
            {
                if (String.Equals(mSearchString, value)) return;
                mSearchString = value;
                OnPropertyChanged("SearchString");
            }
        }

        private DelegateCommand mExitSearchModeCommand;

        public ICommand ExitSearchModeCommand
        {
            get { return mExitSearchModeCommand; }
        }

        /// <summary>
        /// While a load is running this only cancels it, and search mode stays on. Otherwise the
        /// state service leaves search mode and the list is reloaded in normal mode.
        /// </summary>
        private void ExitSearchModeAction()
        {
            if (!IsInSearchMode) return;
            if (mIsLoading)
            {
                CancelSupply();
                return;
            }
            mCurrentStateService.ExitWebProductsSearchMode();
            InitializeCollection();
        }

        private bool CanExitSearchMode()
        {
            return true;
        }

        private Boolean mIsShowingStarredModeMessage;

        public Boolean IsShowingStarredModeMessage
        {
            get { return mIsShowingStarredModeMessage; }
            set
            {
                if (mIsShowingStarredModeMessage == value) return;
                mIsShowingStarredModeMessage = value;
                OnPropertyChanged("IsShowingStarredModeMessage");
            }
        }

        private Boolean mShowOnlyStarredWebProducts;

        public Boolean ShowOnlyStarredWebProducts
        {
            get { return mShowOnlyStarredWebProducts; }
            set
            {
                if (mShowOnlyStarredWebProducts == value) return;
                mShowOnlyStarredWebProducts = value;
                OnPropertyChanged("ShowOnlyStarredWebProducts");
                OnShowOnlyStarredWebProductsChanged(value);
            }
        }

        /// <summary>
        /// The refresh may remove or add the selected item. RestorePreviousSelection then selects
        /// the state service's product again if the view lost it, and the starred message is
        /// recomputed.
        /// </summary>
        private void OnShowOnlyStarredWebProductsChanged(Boolean newValue)
        {
            Analytics.TrackFeature(Analytics.Features.WebProducts_StarredProducts);
            mWebProductsCollectionView.Refresh();
            RestorePreviousSelection();
            PerformStarredModeChecks();
        }

        #endregion


        [ImportingConstructor]
        public WebProductsViewModel(IKeyboardService keyboardService, IDCWebAccountManager dcwed, IDCWebProductsManager webproductsManager,
                        IWebProductPreviewsManager previewsManager, ICurrentStateService stateService, ISettingsManager settingsManager,
                        IMessageMediator messanger, ILightboxPresenterService lightboxService, IMessageDialog messageDialog, 
                        IDCWebProductsUpdatesManager webProductsUpdatesManager, IDragDropDataObjectManager dragDropDataObjectManager)
        {
            mDCWebAccountManager = dcwed;
            mDCWebProductsManager = webproductsManager;
            mPreviewsManager = previewsManager;
            mCurrentStateService = stateService;
            mSettingsManager = settingsManager;
            mMessanger = messanger;
            mLightboxPresenterService = lightboxService;
            mMessageDialog = messageDialog;
            mDragDropDataObjectManager = dragDropDataObjectManager;
            mDCWebProductsUpdatesManager = webProductsUpdatesManager;
            mDCWebProductsUpdatesManager.NewProductsAvailable += OnDCWebProductsManagerNewProductsAvailableEventHandler;

            mWebProductsSupplyLock = new AsyncLock();
            mWebProducts = new System.Collections.ObjectModel.ObservableCollection<WebProductViewModel>();
            mWebProductsCollectionView = new ListCollectionView(mWebProducts);
            mWebProductsComparer = new WebProductsViewModel.WebProductsComparer();
            mWebProductsCollectionView.CustomSort = mWebProductsComparer;
            mWebProductsCollectionView.Filter = WebProductsFilter;

            mExitSearchModeCommand = new DelegateCommand(ExitSearchModeAction,
                                                CanExitSearchMode);
            mShowAllCommand = new DelegateCommand(ShowAllAction,
                                                CanShowAll);

            // Ctrl+F sends the search-mode message only while the pointer is over this view, so
            // the shortcut doesn't act on other panes.
            keyboardService.RegisterHandler(Key.F, ModifierKeys.Control,
                () =>
                {
                    if (IsMouseOver)
                        mMessanger.SendMessage("ActivateWebProductsSearchModeMessage");
                }
            );

            mDCWebAccountManager.Initialized += OnDCWebAccountManagerInitializedEventHandler;
            mDCWebAccountManager.UserLoggedIn += OnDCWebAccountManagerWebUserLoggedInEventHandler;
            mDCWebAccountManager.UserLoggedOut += OnDCWebAccountManagerUserLoggedOutEventHandler;
            mCurrentStateService.SelectedWebProductChanged += OnStateServiceSelectedWebProductChangedEventHandler;
            mCurrentStateService.SelectedWebCategoryChanged += OnStateServiceSelectedWebCategoryChangedEventHandler;
            mCurrentStateService.WebProductsSearchModeEntered += OnStateServiceWebProductsSearchModeEnteredExitedEventHandler;
            mCurrentStateService.WebProductsSearchModeExited += OnStateServiceWebProductsSearchModeEnteredExitedEventHandler;            
            mSettingsManager.SettingChanged += OnSettingsManagerSettingChangedEventHandler;

            mMessanger.RegisterHandler("RefreshWebProductsMessage", OnRefreshWebProductsMessageHandler);
            mMessanger.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
            mMessanger.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);

            // No category filter until the category is read at full initialization, at login or
            // from a category change.
            mCurrentWebCategoryID = -1;
        }

        #region Methods

        /// <summary>
        /// Starts the load without waiting for it. Exceptions that escape InitializeCollectionAsync
        /// are logged and not rethrown.
        /// </summary>
        private void InitializeCollection()
        {
            InitializeCollectionAsync().CaptureContext().
                OnError(
                (ex) => {
                    Log.Error(ex, "Error while initializing collection");
                }
            );
        }

        private async Task InitializeCollectionAsync()
        {
            // Cancelling before waiting on the lock makes the earlier load skip its results and
            // release the lock sooner.
            CancelSupply();

            using (await mWebProductsSupplyLock.AcquireLockAsync())
            {
                try
                {
                    // Sets the field directly, so no change notification is raised and no null is
                    // pushed to the state service. The state service keeps its product, and
                    // RestorePreviousSelection can select it again after the load.
                    mSelectedWebProduct = null;
                    CleanCollection();
                    
                    SearchString = mCurrentStateService.WebProductsSearchString;
                    // Set before any item is added, so the comparer already sorts the new items by
                    // the right key.
                    IsInSearchMode = mCurrentStateService.WebProductsMode.IsSearchMode();

                    // During a login download, IsDownloadingWebProducts is the busy flag and
                    // IsLoading stays false.
                    if (!IsDownloadingWebProducts)
                        IsLoading = true;
                    
                    // Stored in the field so that CancelSupply, called by a later load or by the
                    // exit-search command, can cancel this supply.
                    mProductsSupplyCTS = new CancellationTokenSource();
                    CancellationToken token = mProductsSupplyCTS.Token;
                    SupplyResults<Interfaces.WebProducts.IWebProduct> results = null;

                    if (mCurrentStateService.WebProductsMode == SupplyMode.Normal)
                    {
                        results = await mDCWebProductsManager.SupplyProductsAsync(token);
                    }
                    else                  
                    {
                        results = await mDCWebProductsManager.SupplyProductsForSearchAsync(mCurrentStateService.WebProductsSearchString, token);
                        
                    }
                    // A supply that was cancelled but still returned is dropped, so stale results
                    // never reach the list.
                    if (!token.IsCancellationRequested)
                    {
                        LoadWebProducts(results);                        
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    Log.Error(ex, "exception while loading web products");
                    mMessageDialog.ShowError("An error occurred while trying to get the products", "Continue");
                }
                finally
                {
                    // Runs on success, on cancel and on error, so the busy flags are always
                    // cleared and the starred message reflects whatever the list now holds.
                    IsLoading = false;
                    IsDownloadingWebProducts = false;
                    mProductsSupplyCTS = null;
                    PerformStarredModeChecks();
                }
            }
        }

        /// <summary>
        /// Does nothing when no supply is running. Setting the field to null stops a second call
        /// from cancelling the same source again.
        /// </summary>
        private void CancelSupply()
        {
            if (mProductsSupplyCTS != null)
            {
                mProductsSupplyCTS.Cancel();
                mProductsSupplyCTS = null;
            }
        }

        /// <summary>
        /// Each item is unhooked and disposed before Clear, so removed view models don't keep
        /// raising events into this class.
        /// </summary>
        private void CleanCollection()
        {
            foreach (WebProductViewModel productvm in mWebProducts)            
                DisconnectProductVM(productvm);            
            mWebProducts.Clear();
        }

        /// <summary>
        /// In effect the message is shown only when the user is logged in, the starred-only filter
        /// is on and no item in the whole collection is starred. In every other case it ends up
        /// false.
        /// </summary>
        private void PerformStarredModeChecks()
        {
            if (!mDCWebAccountManager.IsUserLoggedIn) IsShowingStarredModeMessage = false;
            else if (IsShowingStarredModeMessage && !ShowOnlyStarredWebProducts) 
                IsShowingStarredModeMessage = false;
            else if (IsShowingStarredModeMessage || ShowOnlyStarredWebProducts)
            {
                // Checks mWebProducts, not the filtered view, so starred items outside the current
                // category still hide the message.
                IsShowingStarredModeMessage = !mWebProducts.Where(vm => vm.IsStarred).Any();
            }
        }

        /// <summary>
        /// Adds every supplied product, passing its Weight to the new view model, and then tries to
        /// select again the product the state service holds.
        /// </summary>
        private void LoadWebProducts(SupplyResults<Interfaces.WebProducts.IWebProduct> supplyResults)
        {
            foreach (SupplyResult<Interfaces.WebProducts.IWebProduct> supplyResult in supplyResults.Results)
            {
                Interfaces.WebProducts.IWebProduct product = supplyResult.Result;
                WebProductViewModel productvm = new WebProductViewModel(product, this, supplyResult.Weight);
                mWebProducts.Add(productvm);
                ConnectProductVM(productvm);
            }
            RestorePreviousSelection();          
        }

        private void ConnectProductVM(WebProductViewModel productvm)
        {
            productvm.PropertyChanged += OnProductVMPropertyChangedEventHandler;
        }

        private void DisconnectProductVM(WebProductViewModel productvm)
        {
            productvm.PropertyChanged -= OnProductVMPropertyChangedEventHandler;
            productvm.Dispose();
        }

        /// <summary>
        /// Only fills an empty selection, so a selection the user made in the list is never
        /// replaced.
        /// </summary>
        private void RestorePreviousSelection()
        {
            Interfaces.WebProducts.IWebProduct currentProduct = mCurrentStateService.SelectedWebProduct;
            if (mSelectedWebProduct == null && currentProduct != null)
            {
                SetSelectedWebProduct(currentProduct);
            }
        }

        /// <summary>
        /// A null product clears the selection. The ignore flag is set only when a selection
        /// exists, because otherwise the setter returns early and the flag would stay set and
        /// swallow the next real selection.
        /// </summary>
        private void SetSelectedWebProduct(Interfaces.WebProducts.IWebProduct product)
        {
            if (product == null)
            {
                mIgnoreNextProductSelection = mSelectedWebProduct != null;
                SelectedWebProduct = null;
                return;
            }
            // Matches on the underlying product's Equals and searches the whole collection,
            // including items the filter hides.
            WebProductViewModel productvm = mWebProducts.FirstOrDefault(vm => vm.WebProduct.Equals(product));
            // If the product isn't in the list and no load is running, the starred filter is
            // turned off or search mode is left. A reload started by leaving search mode runs
            // later, and LoadWebProducts then selects the product through
            // RestorePreviousSelection.
            if (productvm == null && !IsLoading)
            {
                if (ShowOnlyStarredWebProducts)
                {
                    ShowOnlyStarredWebProducts = false;
                }
                else if (IsInSearchMode)
                {
                    ExitSearchModeAction();
                }
                productvm = mWebProducts.FirstOrDefault(vm => vm.WebProduct.Equals(product));
            }

            // Only an item that the current filter shows is selected. A hidden product stays
            // selected in the state service only.
            if (productvm != null && mWebProductsCollectionView.PassesFilter(productvm))
            {
                // Set only when the setter will actually change the value, for the same reason as
                // in the null case above.
                mIgnoreNextProductSelection = mSelectedWebProduct != productvm;
                SelectedWebProduct = productvm;
            }
        }

        /// <summary>
        /// Search mode shows every result, and so does having no starred filter with category -1.
        /// For example, with category -2 and starred-only on, an item passes only if it is starred
        /// and IsSample is true.
        /// </summary>
        private Boolean WebProductsFilter(Object productvm)
        {
            if (IsInSearchMode || (!mShowOnlyStarredWebProducts && mCurrentWebCategoryID == -1)) return true;
            WebProductViewModel wpvm = (WebProductViewModel)productvm;
            Boolean retValue = (!mShowOnlyStarredWebProducts || wpvm.IsStarred)
                                && 
                                (mCurrentWebCategoryID == -1
                                || (mCurrentWebCategoryID == -2 ? wpvm.WebProduct.IsSample : wpvm.WebProduct.IsFromCategory(mCurrentWebCategoryID, true)));

            return retValue;
        }

        internal void ShowLightbox(Interfaces.WebProducts.IWebProduct product)
        {
            Analytics.TrackFeature(Analytics.Features.WebProducts_ShowLightbox);
            // The preview opens at index 0.
            mLightboxPresenterService.Show(product, 0, null);
        }
        
        #endregion


        #region Event Handlers

        /// <summary>
        /// Reads the state service's category once the application is fully set up, and refreshes
        /// the view only if the category changed.
        /// </summary>
        private void OnApplicationFullyInitializedMessageHandler()
        {
            Int64 currentId = mCurrentStateService.SelectedWebCategoryID;
            if (mCurrentWebCategoryID != currentId)
            {
                mCurrentWebCategoryID = currentId;
                mWebProductsCollectionView.Refresh();
            }
        }

        /// <summary>
        /// Saves the starred-only filter so the account-initialized handler can restore it at the
        /// next start. A failure is logged so shutdown goes on.
        /// </summary>
        private void OnApplicationIsShuttingDownMessageHandler()
        {
            try
            {
                mSettingsManager.ShowOnlyStarredProducts = mShowOnlyStarredWebProducts;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving settings");
            }
        }

        /// <summary>
        /// Ignored during a login download, because that load is already fetching the list.
        /// </summary>
        private void OnRefreshWebProductsMessageHandler()
        {
            if (IsDownloadingWebProducts) return;
            InitializeCollection();
        }

        /// <summary>
        /// The saved filter is restored before the first load, so the starred message check at the
        /// end of that load uses it.
        /// </summary>
        private void OnDCWebAccountManagerInitializedEventHandler(Object sender, EventArgs e)
        {
            ShowOnlyStarredWebProducts = mSettingsManager.ShowOnlyStarredProducts;
            InitializeCollection();
        }

        /// <summary>
        /// Takes the current category and leaves search mode. The downloading flag is set before
        /// the load so IsLoading stays false, and refresh and search-mode events are ignored until
        /// the load's finally block clears the flag.
        /// </summary>
        private void OnDCWebAccountManagerWebUserLoggedInEventHandler(Object sender, System.EventArgs e)
        {
            mCurrentWebCategoryID = mCurrentStateService.SelectedWebCategoryID;
            if (IsInSearchMode)
                mCurrentStateService.ExitWebProductsSearchMode(); 
            IsDownloadingWebProducts = true;
            InitializeCollection();
        }

        /// <summary>
        /// Removes the category filter. A selected sample product stays selected, and any other
        /// selection is cleared through the setter, which also clears it in the state service.
        /// </summary>
        private void OnDCWebAccountManagerUserLoggedOutEventHandler(Object sender, System.EventArgs e)
        {
            mCurrentWebCategoryID = -1;
            if (IsInSearchMode)
                mCurrentStateService.ExitWebProductsSearchMode();
            if (mSelectedWebProduct != null && !mSelectedWebProduct.IsSample)
                SelectedWebProduct = null;
            InitializeCollection();
        }

        /// <summary>
        /// Ignored when logged out or in search mode. Otherwise new products are added without a
        /// reload, with weight 0, and the custom sort places them by name.
        /// </summary>
        private void OnDCWebProductsManagerNewProductsAvailableEventHandler(Object sender, NewProductsAvailableEventArgs args)
        {
            if (!mDCWebAccountManager.IsUserLoggedIn) return;

            if (!IsInSearchMode)
            {
                foreach (Interfaces.WebProducts.IWebProduct product in args.NewProducts)
                {
                    WebProductViewModel productvm = new WebProductViewModel(product, this, 0.0f);
                    mWebProducts.Add(productvm);
                    ConnectProductVM(productvm);
                }
            }
        }

        /// <summary>
        /// Skips exactly one event, the one caused by this class's own write in
        /// OnSelectedWebProductChanged.
        /// </summary>
        private void OnStateServiceSelectedWebProductChangedEventHandler(Object sender, SelectedWebProductChangedEventArgs e)
        {
            if (mIgnoreNextStateServiceEvent)
            {
                mIgnoreNextStateServiceEvent = false;
                return;
            }
            SetSelectedWebProduct(e.NewValue);
        }

        /// <summary>
        /// The refresh may hide the selected item. RestorePreviousSelection then selects the state
        /// service's product again if it is now shown.
        /// </summary>
        private void OnStateServiceSelectedWebCategoryChangedEventHandler(Object sender, SelectedWebCategoryChangedEventArgs e)
        {
            mCurrentWebCategoryID = e.NewValue;
            mWebProductsCollectionView.Refresh();
            RestorePreviousSelection();
        }

        /// <summary>
        /// Used for both entering and leaving search mode. InitializeCollectionAsync reads the mode
        /// and search string from the state service, so one handler covers both.
        /// </summary>
        private void OnStateServiceWebProductsSearchModeEnteredExitedEventHandler(Object sender, EventArgs e)
        {
            if (IsDownloadingWebProducts) return;
            InitializeCollection();
        }

        /// <summary>
        /// Only this one setting value triggers a reload. All other settings are ignored here.
        /// </summary>
        private void OnSettingsManagerSettingChangedEventHandler(Object sender, SettingChangedEventArgs e)
        {
            if (e.Value == 46)
            {
                InitializeCollection();
            }          
        }

        /// <summary>
        /// Only IsStarred changes matter, and only while the starred-only filter is on. The refresh
        /// then hides an unstarred item and the message is recomputed.
        /// </summary>
        private void OnProductVMPropertyChangedEventHandler(Object sender, PropertyChangedEventArgs e)
        {
            WebProductViewModel vm = (WebProductViewModel)sender;
            if (e.PropertyName.Equals(ExpressionsUtils.GetPropertyName(() => vm.IsStarred)))
            {
                if (mShowOnlyStarredWebProducts)
                {
                    mWebProductsCollectionView.Refresh();
                    PerformStarredModeChecks();
                }
            }
        }

        #endregion
    }
}
