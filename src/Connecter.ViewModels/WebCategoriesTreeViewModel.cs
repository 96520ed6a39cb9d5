/*
 * Keeps a single shared tree of web categories for a drop-down and tracks which one view is
 * chosen: all products, sample products only, or one category node. That choice is stored in
 * mCurrentStateService.SelectedWebCategoryID as -1, -2 or the category ID. Categories load
 * asynchronously from the market manager after initialization with a logged-in user or on login,
 * and reload on a categories-changed message or new products. Logout cancels the load and clears
 * everything. Node IsSelected changes are gathered during an atomic selection and committed only
 * when it ends, so the stored ID and SelectedNode change once per selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using sybelio;
using sybelio.Collections;
using sybelio.ComponentModel;
using sybelio.Presentation.WPF.Commands;

using Connecter.Controls;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects.WebProducts;
using Connecter.Model.Web;


namespace Connecter.ViewModels
{
    /// <summary>
    /// Exported under a view model name; the shared creation policy makes the composition container
    /// hand out one instance.
    /// </summary>
    [Connecter.Composition.ExportViewModel("WebCategoriesTreeViewModel")]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class WebCategoriesTreeViewModel : TreeBaseViewModel<IWebCategory>
    {
        #region Fields

        readonly IDCWebAccountManager mDCAccountManager;
        readonly IDCWebMarketManager mDCMarketManager;
        readonly IDCWebProductsManager mDCProductsManager;
        readonly ITreeAdapter<IWebCategory> mWrappedObjectTreeAdapter;
        readonly ICurrentStateService mCurrentStateService;
        readonly ISettingsManager mSettingsManager;
        readonly IMessageMediator mMessanger;
        readonly Connecter.Model.WebProducts.DC.IDCWebProductsUpdatesManager mDCWebProductsUpdatesManager;

        /// <summary>
        /// Holds the categories load that is in flight; InitializeCollection cancels it together
        /// with its continuations before starting another, so a superseded load cannot fill the
        /// tree.
        /// </summary>
        TaskMonitor<IEnumerable<IWebCategory>> mCategoriesSupplyTaskMonitor;

        /// <summary>
        /// Committed category node; null means the all-products or sample view, told apart by
        /// mAreOnlySampleProductsShown.
        /// </summary>
        WebCategoriesTreeNodeViewModel mSelectedNode;
        /// <summary>
        /// Last node whose IsSelected turned true since the current atomic selection started;
        /// committed in OnAtomicSelectionEnded.
        /// </summary>
        TreeNodeBaseViewModel<IWebCategory> mSelectedNodeDuringAtomicSelection;
        /// <summary>
        /// Set while this class clears IsSelected itself, so OnNodeIsSelectedChanged does not
        /// record those changes as user selections.
        /// </summary>
        bool mIgnoreNodeSelectedEvent;
        AtomicSelection mAtomicSelectionHelper;

        bool mIsDropDownEnabled;
        bool mIsDropDownOpen;
        int mAllProductsCount;
        bool mAreOnlySampleProductsShown;
        int mSampleProductsCount;

        #endregion // Fields

        #region Properties

        private WebCategoriesTreeNodeViewModel SelectedNode
        {
            get { return mSelectedNode; }
            // Both dependent properties read mSelectedNode, so they are re-announced here; writing
            // the field directly, as ResetCollection does, sends no notifications.
            set
            {
                mSelectedNode = value;
                OnPropertyChanged("DropDownHeaderText");
                OnPropertyChanged("AreAllProductsShown");
            }
        }

        public AtomicSelection AtomicSelectionHelper
        {
            get { return mAtomicSelectionHelper; }
        }

        public string DropDownHeaderText
        {
            get
            {
                // The node name wins over sample mode, e.g. a selected node named "Fonts" gives
                // "FONTS" even if the sample flag is set.
                if (mSelectedNode != null)
                    return mSelectedNode.Name.ToUpperInvariant();
                else if (mAreOnlySampleProductsShown)
                    return "SAMPLE";
                return "ALL PRODUCTS";
            }
        }

        public bool IsDropDownEnabled
        {
            get { return mIsDropDownEnabled; }
            private set
            {
                if (mIsDropDownEnabled == value)
                    return;
                mIsDropDownEnabled = value;
                OnPropertyChanged("IsDropDownEnabled");
            }
        }

        public bool IsDropDownOpen
        {
            get { return mIsDropDownOpen; }
            set
            {
                if (mIsDropDownOpen == value)
                    return;
                mIsDropDownOpen = value;
                OnPropertyChanged("IsDropDownOpen");
            }
        }

        public bool AreAllProductsShown
        {
            // True only when no node is committed and sample mode is off.
            get { return (mSelectedNode == null && !mAreOnlySampleProductsShown); }
            // A value assigned here is discarded; changes are announced by the SelectedNode setter
            // and SetAreOnlySampleProductsShown.
            set
            {
                // needed to redefine setter in order for PropertyChanged event to work
            }
        }

        public int AllProductsCount
        {
            get { return mAllProductsCount; }
            private set
            {
                if (mAllProductsCount == value)
                    return;
                mAllProductsCount = value;
                OnPropertyChanged("AllProductsCount");
            }
        }

        public bool AreOnlySampleProductsShown
        {
            get { return mAreOnlySampleProductsShown; }
            set
            {
                // needed to redefine setter in order for PropertyChanged event to work
            }
        }

        /// <summary>
        /// The only writer of the sample flag, raising change notification for the flag and the two
        /// properties computed from it.
        /// </summary>
        private void SetAreOnlySampleProductsShown(bool val)
        {
            mAreOnlySampleProductsShown = val;
            OnPropertyChanged("AreOnlySampleProductsShown");
            OnPropertyChanged("AreAllProductsShown");
            OnPropertyChanged("DropDownHeaderText");
        }

        public int SampleProductsCount
        {
            get { return mSampleProductsCount; }
            private set
            {
                if (mSampleProductsCount == value)
                    return;
                mSampleProductsCount = value;
                OnPropertyChanged("SampleProductsCount");
            }
        }

        #endregion // Properties

        #region Commands

        #region ShowAllProductsCommand

        DelegateCommand mShowAllProductsCommand;

        public ICommand ShowAllProductsCommand
        {
            get { return mShowAllProductsCommand; }
        }

        /// <summary>
        /// Deselecting first keeps the node's IsSelected change from being recorded; -1 is below
        /// zero, so a later reload searches for no node.
        /// </summary>
        void ShowAllProductsAction()
        {
            DeselectCurrentCategoryNode();
            SetAreOnlySampleProductsShown(false);
            mCurrentStateService.SelectedWebCategoryID = -1;
        }

        bool CanShowAllProducts()
        {
            return true;
        }

        #endregion // ShowAllProductsCommand

        #region ShowSampleProductsCommand

        DelegateCommand mShowSampleProductsCommand;

        public ICommand ShowSampleProductsCommand
        {
            get { return mShowSampleProductsCommand; }
        }

        /// <summary>
        /// -2 is the value OnCategoriesSupplyFinished checks to restore sample mode after a reload.
        /// </summary>
        void ShowSampleProductsAction()
        {
            DeselectCurrentCategoryNode();
            SetAreOnlySampleProductsShown(true);
            mCurrentStateService.SelectedWebCategoryID = -2;
        }

        /// <summary>
        /// Re-queried by the UI through RaiseCanExecuteChanged in OnSettingsManagerSettingChanged.
        /// </summary>
        bool CanShowSampleProducts()
        {
            return mSettingsManager.ShowSampleProducts;
        }

        #endregion // ShowSampleProductsCommand

        #endregion // Commands

        #region Constructors

        [System.ComponentModel.Composition.ImportingConstructor]
        public WebCategoriesTreeViewModel(
            IDCWebAccountManager dcaccountManager, 
            IDCWebMarketManager dcmarketManager,
            IDCWebProductsManager dcproductsManager,
            ITreeAdapter<IWebCategory> wrappedObjectTreeAdapter,
            ICurrentStateService currentStateService,
            ISettingsManager settingsManager,
            IMessageMediator messanger,
            Connecter.Model.WebProducts.DC.IDCWebProductsUpdatesManager webProductsUpdatesManager
            )
        {
            mDCAccountManager = dcaccountManager;
            mDCMarketManager = dcmarketManager;
            mDCProductsManager = dcproductsManager;
            mWrappedObjectTreeAdapter = wrappedObjectTreeAdapter;
            mCurrentStateService = currentStateService;
            mSettingsManager = settingsManager;
            mMessanger = messanger;
            mDCWebProductsUpdatesManager = webProductsUpdatesManager;

            // New products trigger a full reload through ResetCollection.
            mDCWebProductsUpdatesManager.NewProductsAvailable += OnNewWebProductsAvailable;

            // Commands:
            mShowAllProductsCommand = new DelegateCommand(this.ShowAllProductsAction, this.CanShowAllProducts);
            mShowSampleProductsCommand = new DelegateCommand(this.ShowSampleProductsAction, this.CanShowSampleProducts);

            // Create the atomic selection helper:
            mAtomicSelectionHelper = new AtomicSelection();
            mAtomicSelectionHelper.Started += this.OnAtomicSelectionStarted;
            mAtomicSelectionHelper.Ended += this.OnAtomicSelectionEnded;

            // Wire up with the DCV account events:
            mDCAccountManager.Initialized += OnDCWebInitialized;
            mDCAccountManager.UserLoggedIn += OnDCWebUserLoggedIn;
            mDCAccountManager.UserLoggedOut += OnDCWebUserLoggedOut;

            mSettingsManager.SettingChanged += this.OnSettingsManagerSettingChanged;

            // A categories-changed message also resets and reloads the tree.
            mMessanger.RegisterHandler("WebCategoriesChangedMessage", OnWebCategoriesChanged);

            // First-level nodes are sorted by name, case-insensitively, through
            // WebCategoriesTreeNodeComparer.
            mFirstLevelCollectionView.CustomSort = new WebCategoriesTreeNodeComparer();
        }
        #endregion // Constructors

        void OnWebCategoriesChanged()
        {
            ResetCollection();
        }

        #region IWebCatalogTreeViewModel Business routies.

        protected override void InitializeCollection()
        {
            // Cancels any earlier load so only the newest one can call OnCategoriesSupplyFinished.
            if (mCategoriesSupplyTaskMonitor != null)
            {
                mCategoriesSupplyTaskMonitor.CancelTask(TaskMonitorCancellationOptions.CancelContinuations);
                mCategoriesSupplyTaskMonitor = null;
            }
            mCategoriesSupplyTaskMonitor = new TaskMonitor<IEnumerable<IWebCategory>>();

            var task = mDCMarketManager.SupplyAllCategoriesAsync(mCategoriesSupplyTaskMonitor.CancellationToken);
            mCategoriesSupplyTaskMonitor.AttachTo(task)
                .CaptureContext()
                .WhenDone(OnCategoriesSupplyFinished);

            // The two count requests are not attached to the monitor; each writes its property
            // when it completes.
            mDCProductsManager.GetProductsCountAsync(true).CaptureContext()
                .WhenDone((count) => { AllProductsCount = count; });

            mDCProductsManager.GetSampleProductsCountAsync().CaptureContext()
                .WhenDone((count) => { SampleProductsCount = count; });
        }

        /// <summary>
        /// Builds first-level nodes from root categories only, meaning those with no ancestors, and
        /// restores the stored selection. With a stored ID of 42 and a root of ID 42, that node is
        /// marked selected and committed, and the search stops.
        /// </summary>
        void OnCategoriesSupplyFinished(IEnumerable<IWebCategory> categories)
        {
            long selectedCategoryID = mCurrentStateService.SelectedWebCategoryID;
            // Negative stored IDs (-1 all, -2 sample) mean no node is looked for.
            bool searchForSelctedNode = (selectedCategoryID >= 0);

            // Internally use an observable collection of tree models:
            foreach (var iccat in categories.Where(c => !c.Ancestors().Any()))
            {
                var category = new WebCategoriesTreeNodeViewModel(this, iccat, mWrappedObjectTreeAdapter, mCurrentStateService);
                if (searchForSelctedNode && iccat.ID == selectedCategoryID)
                {
                    category.IsSelected = true;
                    searchForSelctedNode = false;
                    SelectedNode = category;
                }
                mFirstLevel.Add(category);
                ConnectNode(category);
            }

            // No root matched, so this falls back to any descendant node already marked
            // IsSelected; SelectedNode becomes null if none is.
            if (searchForSelctedNode)
            {
                // category no longer exists
                SelectedNode = mFirstLevel.Cast<WebCategoriesTreeNodeViewModel>().Descendants().FirstOrDefault((vm) => vm.IsSelected);
            }
            else if (selectedCategoryID == -2)
            {
                SetAreOnlySampleProductsShown(true);
            }

            // Flag from the base class recording that the tree is filled.
            mIsCollectionInitialized = true;
        }

        /// <summary>
        /// Clears the tree, drops the node reference without notifications, zeroes the product
        /// count and reloads; the stored category ID is kept, so the reload reselects the same
        /// category.
        /// </summary>
        void ResetCollection()
        {
            CleanCollection();
            mSelectedNode = null;
            AllProductsCount = 0;
            InitializeCollection();
        }

        /// <summary>
        /// Clears the node's flag with recording suppressed, so the deselection is not treated as a
        /// new selection.
        /// </summary>
        void DeselectCurrentCategoryNode()
        {
            if (SelectedNode == null)
                return;

            // ignore this event:
            mIgnoreNodeSelectedEvent = true;

            SelectedNode.IsSelected = false;
            SelectedNode = null;

            // allow monitoring:
            mIgnoreNodeSelectedEvent = false;
        }

        #endregion // IWebCatalogTreeViewModel Business routies.

        #region Event Handlers

        void OnAtomicSelectionStarted(object sender, SingleValueEventArgs<object> e)
        {
            // Forgets any candidate from an earlier selection.
            mSelectedNodeDuringAtomicSelection = null;
        }

        void OnAtomicSelectionEnded(object sender, SingleValueEventArgs<object> e)
        {
            // Commits only if a node turned selected during the selection, e.g. clicking node A
            // then node B commits only B. If none did, nothing changes.
            if (mSelectedNodeDuringAtomicSelection != null)
            {
                SetAreOnlySampleProductsShown(false);
                mCurrentStateService.SelectedWebCategoryID = mSelectedNodeDuringAtomicSelection.WrappedObject.ID;
                // The previous node is cleared silently so its change is not recorded as a
                // selection.
                if (SelectedNode != null && SelectedNode.IsSelected)
                {
                    mIgnoreNodeSelectedEvent = true;
                    SelectedNode.IsSelected = false;
                    mIgnoreNodeSelectedEvent = false;
                }

                SelectedNode = (WebCategoriesTreeNodeViewModel)mSelectedNodeDuringAtomicSelection;
                mSelectedNodeDuringAtomicSelection = null;
            }
        }

        // Alers the Atomic selection (must listen to svery IsSelected event):
        protected override void OnNodeIsSelectedChanged(TreeNodeBaseViewModel<IWebCategory> nodevm, bool newValue)
        {
            // Only changes to true are recorded and the latest one wins; changes made while
            // suppressed are skipped.
            if (mIgnoreNodeSelectedEvent)
                return;

            if (newValue)
                mSelectedNodeDuringAtomicSelection = nodevm;
        }

        void OnDCWebInitialized(object sender, EventArgs e)
        {
            // Loads only if a user is already logged in; otherwise loading waits for UserLoggedIn.
            if (mDCAccountManager.IsUserLoggedIn)
            {
                InitializeCollection();
                IsDropDownEnabled = true;
            }
        }

        void OnDCWebUserLoggedOut(object sender, EventArgs e)
        {
            // Cancels the load so its result cannot refill the tree after logout.
            if (mCategoriesSupplyTaskMonitor != null)
            {
                mCategoriesSupplyTaskMonitor.CancelTask(TaskMonitorCancellationOptions.CancelContinuations);
                mCategoriesSupplyTaskMonitor = null;
            }

            CleanCollection();
            DeselectCurrentCategoryNode();
            SetAreOnlySampleProductsShown(false);
            AllProductsCount = 0;
            IsDropDownEnabled = false;
            // Resets the stored choice so the next login starts at all products;
            // SampleProductsCount is not reset.
            mCurrentStateService.SelectedWebCategoryID = -1;
        }

        void OnDCWebUserLoggedIn(object sender, EventArgs e)
        {
            InitializeCollection();
            IsDropDownEnabled = true;
        }

        private void OnNewWebProductsAvailable(object sender, Connecter.Model.WebProducts.DC.NewProductsAvailableEventArgs args)
        {
            ResetCollection();
        }

        void OnSettingsManagerSettingChanged(object sender, SettingChangedEventArgs e)
        {
#pragma warning disable 618
            // Warning 618 flags use of an obsolete member; it is silenced around this comparison
            // of the changed key.
            if (e.Value == SettingsKeys.ShowSampleProducts)
#pragma warning restore 618
            {
                mShowSampleProductsCommand.RaiseCanExecuteChanged();

                // If sample products get turned off while sample mode is shown, the view falls
                // back to all products.
                if (!mSettingsManager.ShowSampleProducts && mAreOnlySampleProductsShown)
                {
                    ShowAllProductsAction();
                }
            }
        }

        #endregion Event Handlers
    }

    /// <summary>
    /// Sorts nodes by category name, ignoring case, e.g. "apps" before "Books". Both items must be
    /// WebCategoriesTreeNodeViewModel or the cast throws.
    /// </summary>
    internal class WebCategoriesTreeNodeComparer : IComparer
    {
        public int Compare(object x, object y)
        {
            var xvm = (WebCategoriesTreeNodeViewModel)x;
            var yvm = (WebCategoriesTreeNodeViewModel)y;

            return string.Compare(xvm.WrappedObject.Name, yvm.WrappedObject.Name, true);
        }
    }
}
