/*
 * Fills the item details panel with type-specific properties and keywords. For the current item it
 * picks the first registered display-info factory that supports it. It creates a provider bound to
 * a fresh cancellation token, subscribes to its DisplayInfoChanged event and starts it. Each
 * change is deferred to application idle and rebuilds both collections from the provider's current
 * DisplayInfo. Only one provider is live at a time: any earlier one is cancelled, disposed and
 * unsubscribed before a new one is created or the state is reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connecter.Model;
using Connecter.UI.Items;
using Connecter.Model.BusinessObjects;
using System.ComponentModel;
using System.Threading;
using Connecter.Services;
using sybelio.Collections;
using sybelio.Presentation.WPF.Commands;
using System.Windows.Input;
using System.Windows.Data;

namespace Connecter.ViewModels.ItemDetails
{
    internal class TypeSpecificItemDetailsViewModel :
        ItemDetailsViewModelBase
    {
        #region Fields
        private readonly ICurrentStateService mCurrentStateService;
        /// <summary>
        /// Copied to an array once, so the injected sequence is enumerated a single time and can be
        /// scanned again by CanShowItemProperties and ShowItemProperties.
        /// </summary>
        private readonly IReadOnlyList<IItemDisplayInfoProviderFactory> mItemDisplayInfoProviderFactories;

        /// <summary>
        /// Provider for the item currently shown, paired with mCurrentOperationTokenSource;
        /// CancelCurrentOperation sets both back to null.
        /// </summary>
        private IItemDisplayInfoProvider mCurrentInfoProvider;
        private CancellationTokenSource mCurrentOperationTokenSource;

        /// <summary>
        /// Source of the Keywords view; cleared and refilled as a whole on each refresh.
        /// </summary>
        protected readonly ObservableCollectionEx<KeywordsInfoViewModel> mKeywords;
        private readonly ListCollectionView mKeywordsCollectionView;
        #endregion

        #region Properties
        public ICollectionView Keywords { get { return mKeywordsCollectionView; } }
        #endregion

        #region Construction
        public TypeSpecificItemDetailsViewModel(
            IDispatcherService dispatcherService,
            ICurrentStateService currentStateService,
            IEnumerable<IItemDisplayInfoProviderFactory> itemDisplayInfoProviderFactories)
            : base("3D FILE", dispatcherService)
        {
            this.mCurrentStateService = currentStateService;
            this.mItemDisplayInfoProviderFactories = itemDisplayInfoProviderFactories.ToArray();

            this.mKeywords = new ObservableCollectionEx<KeywordsInfoViewModel>();
            this.mKeywordsCollectionView = new ListCollectionView(this.mKeywords);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears the collections, then tears down the running provider so it triggers no further
        /// refreshes.
        /// </summary>
        protected override void ResetState()
        {
            ResetProperties();
            CancelCurrentOperation();
        }

        protected override Boolean CanShowItemProperties(IBaseItem item)
        {
            // An item can be shown if any factory supports it; ShowItemProperties then uses the
            // first such factory in registration order.
            return this.mItemDisplayInfoProviderFactories.Any(f => f.SupportsItem(item));
        }

        protected override void ShowItemProperties()
        {
            if (Item == null)
                return;

            // Cancelled before a new provider is chosen, so a provider for the previous item
            // cannot keep updating this view.
            CancelCurrentOperation();

            // Find the corresponding provider.
            var provider = this.mItemDisplayInfoProviderFactories.FirstOrDefault(p => p.SupportsItem(Item));

            // Not found? => Opps!.
            if (provider == null)
            {
                // No factory supports Item, so the panel is hidden and no provider is created.
                IsVisible = false;
                return;
            }

            Title = provider.Title;

            // Set up the new operation.
            this.mCurrentOperationTokenSource = new CancellationTokenSource();
            var token = this.mCurrentOperationTokenSource.Token;

            this.mCurrentInfoProvider = provider.Create(Item, token);
            // Subscribed before RunAsync is called, so changes the provider reports while running
            // are not missed.
            this.mCurrentInfoProvider.DisplayInfoChanged += OnCurrentInfoProviderDisplayInfoChangedEventHandler;

            // Shows whatever DisplayInfo the provider holds right after creation, before it has
            // been run.
            RefreshDisplayInfo();

            // ... and run it.
            this.mCurrentInfoProvider.RunAsync();
        }

        /// <summary>
        /// Rebuilds from scratch instead of diffing: both collections are cleared, then every
        /// property value is added and each keyword is wrapped in a KeywordsInfoViewModel.
        /// </summary>
        private void RefreshDisplayInfo()
        {
            ResetProperties();

            if (this.mCurrentInfoProvider != null)
            {
                foreach (var displayProperty in this.mCurrentInfoProvider.DisplayInfo.Properties)
                    this.mProperties.Add(displayProperty.Value);
                
                if (this.mCurrentInfoProvider.DisplayInfo.Keywords.Any())
                {
                    foreach (var keyword in this.mCurrentInfoProvider.DisplayInfo.Keywords)
                    {
                        this.mKeywords.Add(new KeywordsInfoViewModel(this.mCurrentStateService, keyword));
                    }

                    // Marks the ends of the keyword list. With three keywords, the first gets
                    // IsFirst and the third gets IsLast; a single keyword gets both. The block is
                    // skipped when there are no keywords, because First and Last would throw on an
                    // empty collection.
                    this.mKeywords.First().IsFirst = true;
                    this.mKeywords.Last().IsLast = true;
                }
            }
        }

        private void ResetProperties()
        {
            this.mKeywords.Clear();
            this.mProperties.Clear();
        }

        /// <summary>
        /// Cancels the token so the running provider can stop, then disposes the provider and
        /// removes the handler. Both fields are set to null, so a second call does nothing.
        /// </summary>
        private void CancelCurrentOperation()
        {
            if (this.mCurrentOperationTokenSource != null)
            {
                this.mCurrentOperationTokenSource.Cancel();
                this.mCurrentOperationTokenSource = null;
            }

            if (this.mCurrentInfoProvider != null)
            {
                this.mCurrentInfoProvider.Dispose();
                this.mCurrentInfoProvider.DisplayInfoChanged -= OnCurrentInfoProviderDisplayInfoChangedEventHandler;
                this.mCurrentInfoProvider = null;
            }
        }
        #endregion

        #region EventHandlers
        /// <summary>
        /// The deferred rebuild reads mCurrentInfoProvider at idle time, not the sender. If the
        /// operation has been cancelled by then, the refresh only leaves the collections empty.
        /// </summary>
        private void OnCurrentInfoProviderDisplayInfoChangedEventHandler(Object sender, EventArgs e)
        {
            // Queue the refresh to the UI thread.
            this.mDispatcherService.OnApplicationIdle(() => RefreshDisplayInfo());
        }
        #endregion
    }

    /// <summary>
    /// A keyword entry in the details panel; TypeSpecificItemDetailsViewModel sets IsFirst and
    /// IsLast after building the list, and both raise change notifications.
    /// </summary>
    internal class KeywordsInfoViewModel : BaseViewModel
    {
        #region Fields
        private readonly ICurrentStateService mCurrentStateService;
        private Boolean mIsFirst;
        private Boolean mIsLast;

        private DelegateCommand mSelectKeywordCommand;
        #endregion

        #region Properties
        public String Keyword { get; set; }

        public Boolean IsFirst
        {
            get { return this.mIsFirst; }
            set
            {
                if (this.mIsFirst == value)
                    return;

                this.mIsFirst = value;
                OnPropertyChanged("IsFirst");
            }
        }

        public Boolean IsLast
        {
            get { return this.mIsLast; }
            set
            {
                if (this.mIsLast == value)
                    return;

                this.mIsLast = value;
                OnPropertyChanged("IsLast");
            }
        }

        public ICommand SelectKeywordCommand { get { return this.mSelectKeywordCommand; } }
        #endregion

        #region Construction
        public KeywordsInfoViewModel(ICurrentStateService currentStateService, String keyword)
        {
            this.mCurrentStateService = currentStateService;
            Keyword = keyword;
            this.mSelectKeywordCommand = new DelegateCommand(SelectKeywordAction, CanSelectKeyword);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Switches the application into items search mode for this keyword, searching in all
        /// folders.
        /// </summary>
        private void SelectKeywordAction()
        {
            this.mCurrentStateService.EnterItemsSearchMode(Keyword, ItemsSupplyMode.SearchInAllFolders);
        }

        private Boolean CanSelectKeyword() { return true; }
        #endregion
    }
}
