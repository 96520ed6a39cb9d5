/*
 * Shows bitmap, XRef and proxy counts for the selected items whose file extension the max-assets
 * manager supports, and offers commands to isolate the found bitmaps or open the
 * manage-external-files window. RefreshSelectedItemsDetails is the entry point, reached on a new
 * selection or when the manage window closes. It resets state, filters the selection, hides the
 * panel when nothing qualifies, starts an async load and analysis for a single item, and shows
 * "Unknown" for several. A cancellation source keeps only the latest load able to publish results.
 * The manage button's visibility is mirrored into the shared UIState singleton.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;

using Connecter.Composition;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using sybelio.Collections;
using sybelio.ComponentModel;
using Connecter.IO;
using sybelio.IO;
using Connecter.Messaging;
using Connecter.Services;
using sybelio.Presentation.WPF.Commands;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.ExternalFiles
{
    [ExportViewModel("ItemsPanelExternalFilesPropertyViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IItemPropertiesViewModel))]
    internal class ItemsPanelExternalFilesPropertyViewModel : BaseViewModel, IItemPropertiesViewModel
    {
        /// <summary>
        /// Delay in seconds handed to the DelayedLoadingIndicatorHelper built in the constructor,
        /// which drives IsLoading.
        /// </summary>
        private const double LoadingIndicatorDelayInSeconds = 0.7;

        /// <summary>
        /// Bitmap asset paths found by the last single-item analysis; the set drops duplicates,
        /// Reset clears it, and the isolate-view command reads it.
        /// </summary>
        private readonly HashSet<FilePath> mBitmapAssetsPaths;

        private readonly IFileSystem mFileSystem;
        private readonly IMessageDialog mMessageDialog;
        private readonly IMessageMediator mMessageMediator;
        private readonly ICurrentStateService mStateService;

        private readonly IMaxAssetsManager mMaxAssetsManager;
        private readonly IPermissionsManager mPermissionsManager;

        private readonly DelayedLoadingIndicatorHelper mLoadingHelper;
        /// <summary>
        /// Token source for the single-item load in progress; a new one is made per load and it is
        /// set to null on cancel, so at most one load is current.
        /// </summary>
        private CancellationTokenSource mGetMaxFileAssetsCancellation;
        private bool mIsLoading;

        private bool mIsVisible;
        private string mBitmapAssetsText;
        /// <summary>
        /// Backs the Properties view; ShowProperties rebuilds it with exactly two lines, "XRefs: n"
        /// and "Proxies: n".
        /// </summary>
        protected readonly ObservableCollectionEx<string> mProperties;
        private readonly ListCollectionView mPropertiesCollectionView;

        private bool mIsManageExternalFilesButtonVisible;

        private readonly DelegateCommand mShowBitmapAssetsInFilesPanelCommand;
        private readonly DelegateCommand mManageExternalFilesCommand;

        public string Title
        {
            get { return "EXTERNAL FILES"; }
        }

        public string PropertiesCategory
        {
            get { return ItemPropertiesCategories.ExternalFiles; }
        }

        public bool IsLoading
        {
            get
            {
                return mIsLoading;
            }
            set
            {
                if (mIsLoading == value)
                {
                    return;
                }

                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public bool IsVisible
        {
            get
            {
                return mIsVisible;
            }
            protected set
            {
                if (mIsVisible == value)
                {
                    return;
                }

                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string BitmapAssetsText
        {
            get
            {
                return mBitmapAssetsText;
            }
            set
            {
                if (string.Equals(mBitmapAssetsText, value))
                {
                    return;
                }

                mBitmapAssetsText = value;
                OnPropertyChanged("BitmapAssetsText");
            }
        }

        public ICollectionView Properties
        {
            get
            {
                return mPropertiesCollectionView;
            }
        }

        public bool IsManageExternalFilesButtonVisible
        {
            get
            {
                return mIsManageExternalFilesButtonVisible;
            }
            set
            {
                if (mIsManageExternalFilesButtonVisible == value)
                {
                    return;
                }

                mIsManageExternalFilesButtonVisible = value;
                OnPropertyChanged("IsManageExternalFilesButtonVisible");

                // The new value is also written to the global UIState, but only when it actually
                // changes, because of the early return above.
                UIState.Instance.IsManageExternalFilesButtonVisible = value;
            }
        }
        #region ShowBitmapAssetsInFilesPanelCommand
        public ICommand ShowBitmapAssetsInFilesPanelCommand
        {
            get { return mShowBitmapAssetsInFilesPanelCommand; }
        }

        private void ShowBitmapAssetsInFilesPanelAction()
        {
            // The set is empty after a reset, a multi-item selection or a failed or cancelled
            // load, and then the command does nothing.
            if (mBitmapAssetsPaths.Any())
            {
                mStateService.EnterIsolateViewItemsMode(mBitmapAssetsPaths);
            }
        }
        #endregion ShowBitmapAssetsInFilesPanelCommand

        #region ManageExternalFilesCommand
        public ICommand ManageExternalFilesCommand
        {
            get { return mManageExternalFilesCommand; }
        }

        private void ManageExternalFilesAction()
        {
            // Tracking runs before the permission check, so denied attempts are counted too.
            Analytics.TrackFeature(Analytics.Features.Files_OpenManageExternalFilesWindow);

            // Permission is checked on every invocation; when it is denied an error dialog appears
            // and no message is sent.
            if (!mPermissionsManager.HasPermissionsFor("f3f8038c-57ae-4cf0-b013-f9a977b08293"))
            {
                mMessageDialog.ShowError("You don't have permissions to perform this action", "OK");
                return;
            }

            // Parameters come from the whole current selection at click time, not from the
            // extension-filtered list used for the statistics.
            var parameters = ManageExternalFilesParams.ForItems(mStateService.ItemsSelection.GetSelectedItems());

            mMessageMediator.SendMessage(new ShowManageExternalFilesWindow(parameters));
        }
        #endregion ManageExternalFilesCommand

        [ImportingConstructor]
        public ItemsPanelExternalFilesPropertyViewModel(IFileSystem fileSystem,
            IMessageDialog messageDialog,
            IMessageMediator messageMediator,
            ICurrentStateService currentStateService,
            IMaxAssetsManager maxAssetsManager,
            IPermissionsManager permissionsManager)
        {
            mFileSystem = fileSystem;
            mMessageDialog = messageDialog;
            mMessageMediator = messageMediator;
            mStateService = currentStateService;
            mMaxAssetsManager = maxAssetsManager;
            mPermissionsManager = permissionsManager;
            mBitmapAssetsPaths = new HashSet<FilePath>();

            // The helper gets a setter delegate, so it sets IsLoading itself between the Start and
            // Stop calls around each load.
            mLoadingHelper = new DelayedLoadingIndicatorHelper(LoadingIndicatorDelayInSeconds, val => IsLoading = val);

            mProperties = new ObservableCollectionEx<string>();
            mPropertiesCollectionView = new ListCollectionView(mProperties);

            mManageExternalFilesCommand = new DelegateCommand(ManageExternalFilesAction);
            mShowBitmapAssetsInFilesPanelCommand = new DelegateCommand(ShowBitmapAssetsInFilesPanelAction);

            // Lets the panel recompute its statistics when the manage-external-files window
            // closes.
            UIState.Instance.PropertyChanged += OnUIStatePropertyChangedEventHandler;
        }

        void IItemPropertiesViewModel.ShowProperties(IItemsSelection itemsSelection)
        {
            // The passed selection is ignored; the refresh reads the selection from the state
            // service instead.
            RefreshSelectedItemsDetails();
        }

        void IItemPropertiesViewModel.ClearProperties()
        {
            Reset();
            IsVisible = false;
        }

        /// <summary>
        /// async void, so callers never await it; the zero placeholders stay visible until a
        /// successful result replaces them, and every exception is caught inside so none escapes
        /// the method.
        /// </summary>
        private async void ShowExternalFilesInfoForSingleItem(IBaseItem item)
        {
            IsManageExternalFilesButtonVisible = false;
            ShowProperties("0", "0", "0");

            //Ensure cancelation in case we are in progress
            CancelSupplyMaxFileAssets();
            // The token is copied to a local so that the checks after each await test this call's
            // token, even if a later call has already replaced the field.
            mGetMaxFileAssetsCancellation = new CancellationTokenSource();
            var cancellation = mGetMaxFileAssetsCancellation.Token;

            mLoadingHelper.Start();

            try
            {
                GetMaxAssetsFromFileResult maxAssetsResult =
                    await mMaxAssetsManager.GetAssetsFromFileAsync(item.FilePath, cancellation);

                // A cancelled or unsuccessful load leaves the zero placeholders in place; the
                // finally block still stops the loading indicator.
                if (cancellation.IsCancellationRequested || !maxAssetsResult.IsSuccessful)
                {
                    return;
                }

                IMaxAssets maxFileAssets = maxAssetsResult.MaxAssets;

                AnalyzeMaxAssetsResult analyzationResult = await AnalyzeAssetsAsync(maxFileAssets, cancellation);
                if (cancellation.IsCancellationRequested)
                {
                    return;
                }

                // Reset has cleared the set before this load began, and the cancellation checks
                // keep a superseded load from adding stale paths.
                mBitmapAssetsPaths.AddRange(analyzationResult.FoundBitmapAssetPaths);

                ShowExternalFilesDetails(analyzationResult.AssetsStats);

                // The manage button appears only when the file reports at least one asset metadata
                // entry.
                IsManageExternalFilesButtonVisible = maxFileAssets.AssetsMetadata.Any();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // The exception is swallowed after logging on a thread-pool task, so a failed load
                // only leaves the placeholders shown.
                Task.Run(() => Log.Error(ex, "Error while getting max file assets for {0}", item.FilePath));
            }
            finally
            {
                // Runs on every exit path, including the early returns and the caught exceptions.
                mLoadingHelper.Stop();
            }
        }

        private void Reset()
        {
            // Clearing the paths and cancelling the pending load come first, so results from an
            // older load cannot be published after the reset.
            mBitmapAssetsPaths.Clear();

            CancelSupplyMaxFileAssets();

            IsManageExternalFilesButtonVisible = false;

            ShowProperties("0", "0", "0");
        }

        private void RefreshSelectedItemsDetails()
        {
            Reset();

            //Filter only those that support max assets manager (max , 3ds files)
            IBaseItem[] selectedItems = mStateService.ItemsSelection.SelectedItems.Select(r => r.Result)
                .Where(i => mMaxAssetsManager.SupportsExtension(i.FilePath.FileExtension))
                .ToArray();

            // When no selected item has a supported extension, the panel is hidden and no load
            // starts.
            if (!selectedItems.Any())
            {
                IsVisible = false;
                return;
            }

            IsVisible = true;

            //Single item selected
            if (selectedItems.Length == 1)
            {
                // Fire-and-forget: this returns at once while the load continues in the
                // background.
                ShowExternalFilesInfoForSingleItem(selectedItems.First());
                return;
            }

            //Multiple items selected
            IsManageExternalFilesButtonVisible = true;
            // Only single items are analysed, so a multi-item selection shows "Unknown" but still
            // offers the manage button.
            ShowProperties("Unknown", "Unknown", "Unknown");
        }

        private void CancelSupplyMaxFileAssets()
        {
            if (mGetMaxFileAssetsCancellation != null)
            {
                // The source is cancelled and then dropped, so a second call does nothing; a load
                // already running sees its own token cancelled.
                mGetMaxFileAssetsCancellation.Cancel();
                mGetMaxFileAssetsCancellation = null;
            }
        }

        private void ShowProperties(string bitmapAssetsText,
            string xrefsCount,
            string proxiesCount)
        {
            BitmapAssetsText = bitmapAssetsText;

            mProperties.Clear();

            mProperties.Add(String.Format("XRefs: {0}", xrefsCount));
            mProperties.Add(String.Format("Proxies: {0}", proxiesCount));
        }

        private Task<AnalyzeMaxAssetsResult> AnalyzeAssetsAsync(IMaxAssets maxFileAssets, CancellationToken cancellation)
        {
            // The analysis works over the asset metadata with the file system, and the same token
            // is passed so a newer selection can stop it.
            AnalyzeMaxAssetsAction action = new AnalyzeMaxAssetsAction(mFileSystem,
                new AnalyzeMaxAssetsActionParams(maxFileAssets.AssetsMetadata, cancellation));
            return action.ExecuteAsync();
        }

        private void ShowExternalFilesDetails(AssetsStats info)
        {
            // Example: 5 assets, 2 missing, 3 found gives "5 (2 missing)", then the ')' is
            // stripped and ", 3 found)" appended, giving "5 (2 missing, 3 found)"; with 0 missing
            // it gives "5 (3 found)", and with both zero just "5".
            var countSB = new StringBuilder(info.BitmapStats.AssetsCount.ToString());
            if (info.BitmapStats.MissingAssetsCount > 0)
            {
                countSB.AppendFormat(" ({0} missing)", info.BitmapStats.MissingAssetsCount);
            }

            if (info.BitmapStats.FoundAssetsCount > 0)
            {
                if (info.BitmapStats.MissingAssetsCount > 0)
                {
                    countSB.Remove(countSB.Length - 1, 1);
                    //Remove ')'

                    countSB.AppendFormat(", {0} found)", info.BitmapStats.FoundAssetsCount);
                }
                else
                {
                    countSB.AppendFormat(" ({0} found)", info.BitmapStats.FoundAssetsCount);
                }
            }

            ShowProperties(countSB.ToString(),
                info.XRefsStats.AssetsCount.ToString(),
                info.ProxiesStats.AssetsCount.ToString());
        }

        private void OnUIStatePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsManageExternalFilesWindowVisible")
            {
                // Only the window closing triggers a refresh, because the files may have been
                // changed while it was open.
                if (!UIState.Instance.IsManageExternalFilesWindowVisible)
                {
                    //Refresh external files info for the selected item (as it might have changed)
                    RefreshSelectedItemsDetails();
                }
            }
        }
    }
}
