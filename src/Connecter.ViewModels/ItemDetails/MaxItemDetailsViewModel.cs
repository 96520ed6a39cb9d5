/*
 * Drives the external-files panel for the current selection. It filters the selection to the
 * extensions the assets manager supports, hides the panel when none remain, and otherwise shows
 * three rows for bitmap, XRef and proxy statistics. For a single item whose file exists, it loads
 * and analyses the file's assets asynchronously. Each refresh or reset cancels the previous load's
 * token, so a stale result is not shown. For several items it shows "Unknown" rows and only
 * decides whether the manage-external-files button is visible. Between PanelActivated and
 * PanelDeactivated it listens to UIState and refreshes when the manage window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using sybelio.Collections;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.Presentation.WPF.Commands;
using Connecter.Components.ManageExternalFiles;

namespace Connecter.ViewModels.ItemDetails
{
    internal class MaxItemDetailsViewModel : BaseViewModel, IItemDetailsViewModel
    {
        #region Constructor

        public MaxItemDetailsViewModel(IMessageDialog messageDialog,
                                       IMessageMediator messageMediator,
                                       ICurrentStateService currentStateService,
                                       IMaxAssetsManager maxAssetsManager,
                                       IPermissionsManager permissionsManager,
                                       IManageExternalFilesPresenterService manageExternalFilesPresenterService)
        {
            this.mMessageDialog = messageDialog;
            this.mMessageMediator = messageMediator;
            this.CurrentStateService = currentStateService;
            this.mMaxAssetsManager = maxAssetsManager;
            this.mPermissionsManager = permissionsManager;
            this.mManageExternalFilesPresenterService = manageExternalFilesPresenterService;
            // The helper receives the delay constant and a callback that sets IsLoading; Start and
            // Stop in ShowExternalFilesInfoForSingleItem bracket each load.
            this.mLoadingHelper = new DelayedLoadingIndicatorHelper(LoadingIndicatorDelayInSeconds, val => { this.IsLoading = val; });
            this.mItemTypeInfoList = new ObservableCollectionEx<MaxAssetItemTypeInfo>();
            this.mItemTypeInfosCollectionView = new ListCollectionView(this.mItemTypeInfoList);
            this.ExternalReferencesViewCommand = new ExternalReferencesViewCommand(this);
            this.mManageExternalFilesCommand = new DelegateCommand(this.ManageExternalFilesAction);
        }

        #endregion

        #region Private Fields

        private const double LoadingIndicatorDelayInSeconds = 0.700;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly IPermissionsManager mPermissionsManager;
        private readonly IManageExternalFilesPresenterService mManageExternalFilesPresenterService;
        private readonly DelayedLoadingIndicatorHelper mLoadingHelper;
        /// <summary>
        /// Non-null only while a single-item load may still be running; CancelSupplyMaxFileAssets
        /// cancels it and clears the field.
        /// </summary>
        private CancellationTokenSource mGetMaxFileAssetsCancellation;
        private bool mIsLoading;
        private bool mIsVisible;
        private ObservableCollectionEx<MaxAssetItemTypeInfo> mItemTypeInfoList;
        private ListCollectionView mItemTypeInfosCollectionView;
        private bool mIsManageExternalFilesButtonVisible;

        #endregion

        #region Properties

        internal ICurrentStateService CurrentStateService { get; private set; }
        internal IBaseItem CurrentItem { get; private set; }

        public string Title => "EXTERNAL FILES";

        public bool IsLoading
        {
            get { return this.mIsLoading; }
            set
            {
                if (this.mIsLoading == value)
                    return;
                this.mIsLoading = value;
                this.OnPropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsVisible
        {
            get { return this.mIsVisible; }
            protected set
            {
                if (this.mIsVisible == value)
                    return;
                this.mIsVisible = value;
                this.OnPropertyChanged(nameof(IsVisible));
            }
        }

        public ICollectionView ItemTypeInfoList => this.mItemTypeInfosCollectionView;

        public ViewModelCommand ExternalReferencesViewCommand { get; private set; }

        public bool IsManageExternalFilesButtonVisible
        {
            get { return this.mIsManageExternalFilesButtonVisible; }
            set
            {
                if (this.mIsManageExternalFilesButtonVisible == value) return;

                this.mIsManageExternalFilesButtonVisible = value;
                this.OnPropertyChanged(nameof(this.IsManageExternalFilesButtonVisible));

                // Also copies the value into the shared UIState singleton, after raising the local
                // change notification.
                UIState.Instance.IsManageExternalFilesButtonVisible = value;
            }
        }

        private readonly DelegateCommand mManageExternalFilesCommand;

        public ICommand ManageExternalFilesCommand => this.mManageExternalFilesCommand;

        #endregion

        #region Public API

        /// <summary>
        /// The details are rebuilt from the current state service's selection.
        /// </summary>
        public void SelectionChanged(ItemsSelectionSnapshot selectionSnapshot)
        {
            RefreshSelectedItemsDetails();
        }

        public void PanelActivated()
        {
            // Each activation adds a handler and PanelDeactivated removes one, so the two calls
            // are expected in pairs.
            UIState.Instance.PropertyChanged += this.OnUIStatePropertyChangedEventHandler;
        }

        public void PanelDeactivated()
        {
            UIState.Instance.PropertyChanged -= this.OnUIStatePropertyChangedEventHandler;
            // Reset cancels any running load before the panel is hidden.
            this.Reset();
            this.IsVisible = false;
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Returns the panel to its empty state: clears the current item, cancels a running load,
        /// hides the manage button and refills the list with three rows built from empty stats.
        /// </summary>
        private void Reset()
        {
            this.CurrentItem = null;
            this.mItemTypeInfoList.Clear();
            this.CancelSupplyMaxFileAssets();
            this.IsManageExternalFilesButtonVisible = false;
            this.RefershExternalReferencesViewCommand();
            this.ShowAssetStats(AssetTypeStats.Emtpy, AssetTypeStats.Emtpy, AssetTypeStats.Emtpy);
        }

        private void RefershExternalReferencesViewCommand()
        {
            this.ExternalReferencesViewCommand.RefreshProperties();
        }

        private void RefreshSelectedItemsDetails()
        {
            this.Reset();
            var supportedSelectedItems = this.GetSupportedItemsFromSelection();
            if (!supportedSelectedItems.Any())
            {
                this.IsVisible = false;
                return;
            }

            this.IsVisible = true;

            // Example: selecting one supported file starts an asset load. Selecting two shows
            // "Unknown" rows and shows the button if at least one of the two files exists on disk.
            if (supportedSelectedItems.Count == 1)
            {
                this.ShowExternalFilesInfoForSingleItem(supportedSelectedItems.First());
            }
            else
            {
                this.IsManageExternalFilesButtonVisible = supportedSelectedItems.Any(i => !i.IsFileMissingInFS);
                this.RefershExternalReferencesViewCommand();
                this.ShowAssetStats(null, null, null);   // For multi-selection we don't show any asset stats
            }
        }

        private IReadOnlyList<IBaseItem> GetSupportedItemsFromSelection()
        {
            return this.CurrentStateService.ItemsSelection.GetAllSelectedItemsWithExtensions(this.mMaxAssetsManager.SupportedExtensions);
        }

        /// <summary>
        /// Cancelling only signals the token; the awaited calls in
        /// ShowExternalFilesInfoForSingleItem check it and return without touching the rows.
        /// </summary>
        private void CancelSupplyMaxFileAssets()
        {
            if (this.mGetMaxFileAssetsCancellation != null)
            {
                this.mGetMaxFileAssetsCancellation.Cancel();
                this.mGetMaxFileAssetsCancellation = null;
            }
        }

        private void ShowAssetStats(AssetTypeStats bitmapStats, AssetTypeStats xrefsStats, AssetTypeStats proxiesStats)
        {
            this.mItemTypeInfoList.Clear();
            this.mItemTypeInfoList.Add(new MaxAssetItemTypeInfo(this, "Bitmaps: ", bitmapStats));
            this.mItemTypeInfoList.Add(new MaxAssetItemTypeInfo(this, "XRefs: ", xrefsStats));
            this.mItemTypeInfoList.Add(new MaxAssetItemTypeInfo(this, "Proxies: ", proxiesStats));
        }

        /// <summary>
        /// Because the method is async void, no caller can await it, so exceptions are caught
        /// inside. Each call first clears the state and cancels the previous load. For an existing
        /// file it then fetches the assets, analyses their metadata and, unless cancelled, shows
        /// the resulting stats.
        /// </summary>
        private async void ShowExternalFilesInfoForSingleItem(IBaseItem item)
        {
            this.CurrentItem = item;
            this.IsManageExternalFilesButtonVisible = false;
            // Empty stats are shown during loading, so the previous item's numbers do not remain
            // on screen.
            this.ShowAssetStats(AssetTypeStats.Emtpy, AssetTypeStats.Emtpy, AssetTypeStats.Emtpy);
            this.CancelSupplyMaxFileAssets();
            // For a file missing on disk, the rows stay empty, the button stays hidden and no load
            // starts.
            if (!item.IsFileMissingInFS)
            {
                this.mGetMaxFileAssetsCancellation = new CancellationTokenSource();
                // The token is captured in a local because a later refresh may replace or null the
                // field while this call is awaiting.
                var cancellationToken = this.mGetMaxFileAssetsCancellation.Token;
                this.mLoadingHelper.Start();
                try
                {
                    var getAssetsResult = await this.mMaxAssetsManager.GetAssetsFromFileAsync(item.FilePath, cancellationToken);
                    // A cancelled load and an unsuccessful result both leave the empty rows in
                    // place.
                    if (!cancellationToken.IsCancellationRequested && getAssetsResult.IsSuccessful)
                    {
                        var maxAssets = getAssetsResult.MaxAssets;
                        var analyzeResult = await this.mMaxAssetsManager.AnalyzeMaxAssetsAsync(maxAssets.AssetsMetadata, cancellationToken);
                        if (cancellationToken.IsCancellationRequested) return;
                        this.ShowExternalFilesDetails(analyzeResult.AssetsStats);
                        // The button is shown only when the file lists at least one asset.
                        this.IsManageExternalFilesButtonVisible = maxAssets.AssetsMetadata.Any();
                        this.RefershExternalReferencesViewCommand();
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Logging runs on a thread-pool task rather than on the calling thread.
                    Task.Run(() => Log.Error(ex, "Error while getting max file assets for {0}", item.FilePath));
                }
                finally
                {
                    // Stop runs on every path, including cancellation and errors.
                    this.mLoadingHelper.Stop();
                }
            }
        }

        private void ShowExternalFilesDetails(AssetsStats assetStats)
        {
            this.ShowAssetStats(assetStats.BitmapStats, assetStats.XRefsStats, assetStats.ProxiesStats);
        }

        /// <summary>
        /// The feature is tracked before the permission check, so refused attempts are counted as
        /// well.
        /// </summary>
        private void ManageExternalFilesAction()
        {
            Analytics.TrackFeature(Analytics.Features.Files_OpenManageExternalFilesWindow);

            if (!this.mPermissionsManager.HasPermissionsFor(ComponentPermissions.ManageExternalFiles))
            {
                this.mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                return;
            }

            // Uses the live selection rather than CurrentItem, so multi-selection works; files
            // missing on disk are left out.
            var selectedItems = GetSupportedItemsFromSelection().Where(i => !i.IsFileMissingInFS).ToArray();
            if (selectedItems.Any())
            {
                this.mManageExternalFilesPresenterService.ShowAsync(ManageExternalFilesParams.ForItems(selectedItems));
            }
        }
        #endregion

        #region Event Handlers

        private void OnUIStatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Refreshes only when the manage window has just become hidden, so changes made in
            // that window show up in the rows.
            if (e.PropertyName == nameof(UIState.IsManageExternalFilesWindowVisible) && !UIState.Instance.IsManageExternalFilesWindowVisible)
            {
                this.RefreshSelectedItemsDetails();
            }
        }

        #endregion
    }
}
