/*
 * Drives a breadcrumb bar that counts the external references in the current items container by
 * kind (bitmaps, proxies, XRefs and missing files) and shows each count as a clickable command.
 * Show opens a cancellation scope, sets the title from the first current item, and either attaches
 * to the current container at once or waits for the state service to report one. Once attached,
 * collection changes and missing-file flag changes re-run the count under an async lock, and the
 * totals are pushed to the commands when the application is idle. Reset cancels pending work,
 * detaches the handlers and hides the commands.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connecter.IO;
using Connecter.Services;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Threading;
using Connecter.Components.ManageExternalFiles;

namespace Connecter.ViewModels.Items
{
    internal class ExternalReferencesBreadcrumbViewModel : BaseViewModel
    {
        private readonly IDispatcherService mDispatcherService;
        private readonly ICurrentStateService mCurrentStateService;
        private readonly IManageExternalFilesPresenterService mManageExternalFilesPresenterService;

        /// <summary>
        /// Serializes count runs so that bursts of container events cannot interleave. Each run
        /// that is waiting recounts the whole container, and acquiring the lock honours the token
        /// so Reset releases any waiters.
        /// </summary>
        private readonly AsyncLock mRefreshCommandsLock = new AsyncLock();
        private IItemsContainer mItemsContainer;

        private CancellationTokenSource mCancellationTokenSource;
        /// <summary>
        /// Copied from the source in Show, so async work started before a Reset still sees the
        /// cancellation after the source is cleared.
        /// </summary>
        private CancellationToken mCancellationToken;
        
        private string mTitle;
        public string Title
        {
            get { return mTitle; }
            set
            {
                // Skips the change notification when the value is unchanged, including null to
                // null.
                if (string.Equals(mTitle, value)) return;
                mTitle = value;
                OnPropertyChanged();
            }
        }

        public ExternalReferencesBreadcrumbViewModel(
            IDispatcherService dispatcherService, 
            ICurrentStateService currentStateService, 
            IManageExternalFilesPresenterService manageExternalFilesPresenterService)
        {
            mDispatcherService = dispatcherService;
            mCurrentStateService = currentStateService;
            mManageExternalFilesPresenterService = manageExternalFilesPresenterService;

            // The four counting commands start hidden with empty titles. They get their text and
            // become visible only after a container has been counted.
            BitmapsCommand = new ViewModelCommand("", ShowBitmapsAction, true) { IsVisible = false };
            ProxiesCommand = new ViewModelCommand("", ShowProxiesAction, true) { IsVisible = false };
            XRefsCommand = new ViewModelCommand("", ShowXrefsAction, true) { IsVisible = false };
            MissingAssetsCommand = new ViewModelCommand("", ShowMissingAssetsAction, true) { IsVisible = false };
            ManageExternalFilesCommand = new ViewModelCommand("MANAGE FILES", ManageExternalFilesAction, true) { IsVisible = false };
        }

        #region Commands

        public ViewModelCommand BitmapsCommand { get; private set; }
        private void ShowBitmapsAction()
        {
            EnterIsolateViewWithAssets(s => s.ExternalReferenceType == ExternalReferenceType.Bitmap);
        }

        public ViewModelCommand ProxiesCommand { get; private set; }
        private void ShowProxiesAction()
        {
            EnterIsolateViewWithAssets(s => s.ExternalReferenceType.IsClassifiedAsProxy());
        }

        public ViewModelCommand XRefsCommand { get; private set; }
        private void ShowXrefsAction()
        {
            EnterIsolateViewWithAssets(s => s.ExternalReferenceType == ExternalReferenceType.XRef);
        }

        public ViewModelCommand MissingAssetsCommand { get; private set; }
        private void ShowMissingAssetsAction()
        {
            EnterIsolateViewWithAssets(s => s.Result.IsFileMissingInFS);
        }

        public ViewModelCommand ManageExternalFilesCommand { get; private set; }
        private void ManageExternalFilesAction()
        {
            // Both a container and at least one current item are required. Without current items
            // nothing opens, even if the container holds supported files.
            if (mItemsContainer == null) return;

            if (!mCurrentStateService.CurrentItems.Any()) return;

            // Only container entries whose extension the presenter supports are kept. The current
            // items are appended after them, and duplicates are not removed.
            var containerItems = mItemsContainer
                    .Where(r => mManageExternalFilesPresenterService.SupportsExtension(r.Result.Extension))
                    .Select(r => r.Result);

            var externalRefs =
                containerItems
                    .Concat(mCurrentStateService.CurrentItems)
                    .ToArray();

            if (!externalRefs.Any()) return;

            mManageExternalFilesPresenterService.Show(ManageExternalFilesParams.ForItems(externalRefs));
        }
        #endregion

        public void Reset()
        {
            // Cancel comes before Dispose so that lock waits, the per-item checks and the idle
            // dispatch in RefreshCommands stop.
            if (mCancellationTokenSource != null)
            {
                mCancellationTokenSource.Cancel();
                mCancellationTokenSource.Dispose();
                mCancellationTokenSource = null;
            }

            // Removes the wait-for-container handler that Show may have added when no container
            // existed yet.
            mCurrentStateService.CurrentItemsContainerChanged -= OnCurrentItemsContainerChangedEventHandler;

            if (mItemsContainer != null)
            {
                mItemsContainer.CollectionChanged -= OnItemsContainerCollectionChangedEventHandler;
                mItemsContainer.ItemChanged -= OnItemsContainerItemChangedEventHandler;

                mItemsContainer = null;
            }

            Title = null;

            BitmapsCommand.Title = null;
            BitmapsCommand.IsVisible = false;

            ProxiesCommand.Title = null;
            ProxiesCommand.IsVisible = false;

            XRefsCommand.Title = null;
            XRefsCommand.IsVisible = false;

            MissingAssetsCommand.Title = null;
            MissingAssetsCommand.IsVisible = false;

            // The manage command keeps its fixed title, so only its visibility is reset.
            ManageExternalFilesCommand.IsVisible = false;
        }

        public void Show()
        {
            // A fresh source is created on each Show because Reset disposes the previous one and
            // sets it to null.
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;

            RefreshTitle();
            ManageExternalFilesCommand.IsVisible = true;

            // With a container already present, counting starts at once. Otherwise attaching waits
            // until the state service raises its change event.
            if (mCurrentStateService.CurrentItemsContainer != null)
            {
                SetContainerFromCurrentStateService();
            }
            else
            {
                mCurrentStateService.CurrentItemsContainerChanged += OnCurrentItemsContainerChangedEventHandler;
            }
        }

        #region Private methods

        private void EnterIsolateViewWithAssets(Func<ItemSupplyResult, bool> predicate)
        {
            if (mItemsContainer != null)
            {
                // Collects the file paths of matching entries in container order. When nothing
                // matches, the isolate mode is not entered.
                var order = mItemsContainer.Where(predicate)
                    .Select(s => s.Result.FilePath).ToArray();
                if (order.Any())
                {
                    mCurrentStateService.EnterIsolateViewItemsMode(order);
                }
            }
        }

        private void SetContainerFromCurrentStateService()
        {
            mItemsContainer = mCurrentStateService.CurrentItemsContainer;
            mItemsContainer.CollectionChanged += OnItemsContainerCollectionChangedEventHandler;
            mItemsContainer.ItemChanged += OnItemsContainerItemChangedEventHandler;

            RefreshCommands();
        }

        private void RefreshTitle()
        {
            // With no current items the title is left as it was, which is null after a Reset.
            if (mCurrentStateService.CurrentItems.Any())
            {
                Title = mCurrentStateService.CurrentItems.First().FileName.ToString();
            }
        }

        /// <summary>
        /// async void, so every exception, cancellation included, is swallowed here. Because of
        /// ConfigureAwait(false) the count may run off the UI thread, and only the final command
        /// update goes through the dispatcher.
        /// </summary>
        async private void RefreshCommands()
        {
            try
            {
                using (await mRefreshCommandsLock.AcquireLockAsync(mCancellationToken).ConfigureAwait(false))
                {
                    // Reset may have cleared the container while this run waited for the lock.
                    if (mItemsContainer == null) return;

                    int bitmapsCount = 0;
                    int xrefCount = 0;
                    int proxiesCount = 0;
                    int missingAssetsCount = 0;

                    foreach (var externalReference in mItemsContainer)
                    {
                        // Checked for every entry so that a Reset stops a long count partway
                        // through.
                        mCancellationToken.ThrowIfCancellationRequested();

                        if (externalReference.Result.IsFileMissingInFS)
                        {
                            missingAssetsCount++;
                        }

                        // A type classified as a proxy is counted only as a proxy, and the missing
                        // count is independent of type. For example, a missing bitmap, an XRef and
                        // a proxy give 1 bitmap, 1 XRef, 1 proxy and 1 missing.
                        if (externalReference.ExternalReferenceType.IsClassifiedAsProxy())
                        {
                            proxiesCount++;
                        }
                        else if (externalReference.ExternalReferenceType == ExternalReferenceType.Bitmap)
                        {
                            bitmapsCount++;
                        }
                        else if (externalReference.ExternalReferenceType == ExternalReferenceType.XRef)
                        {
                            xrefCount++;
                        }
                    }

                    // The lambda captures the finished totals. They are applied when the
                    // application is idle, and the token lets Reset drop an update that has not
                    // run yet.
                    await mDispatcherService
                        .OnApplicationIdleAsync(() => RefreshCommands(bitmapsCount, xrefCount, proxiesCount, missingAssetsCount), mCancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception)
            {
            }
        }

        private void RefreshCommands(int bitmapsCount, int xrefCount, int proxiesCount, int missingAssetsCount)
        {
            // These three are shown even at zero, as in "0 bitmaps".
            BitmapsCommand.Title = $"{bitmapsCount} bitmaps";
            BitmapsCommand.IsVisible = true;

            ProxiesCommand.Title = $"{proxiesCount} proxies";
            ProxiesCommand.IsVisible = true;

            XRefsCommand.Title = $"{xrefCount} XRefs";
            XRefsCommand.IsVisible = true;

            // The missing command appears only when at least one file is missing. It is hidden
            // again here when the count drops back to zero.
            if (missingAssetsCount > 0)
            {
                MissingAssetsCommand.Title = $"{missingAssetsCount} missing";
                MissingAssetsCommand.IsVisible = true;
            }
            else
            {
                MissingAssetsCommand.IsVisible = false;
            }
        }

        #endregion

        #region Event handlers

        private void OnItemsContainerItemChangedEventHandler(object sender, ObjectChangeEventArgs<IBaseItem> e)
        {
            // Only changes to the missing-file flag trigger a recount. Other item property changes
            // leave the counts as they are.
            if (e.PropertyName == nameof (IBaseItem.IsFileMissingInFS))
            {
                RefreshCommands();
            }
        }

        private void OnItemsContainerCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset recounts the whole container, not just the changed entries.
            RefreshCommands();
        }

        private void OnCurrentItemsContainerChangedEventHandler(object sender, sybelio.OldNewValueEventArgs<IItemsContainer> e)
        {
            // Attaches only while the current scope is not cancelled and the new container is
            // non-null. A null container keeps the breadcrumb waiting for the next change.
            if (!mCancellationTokenSource.IsCancellationRequested && mCurrentStateService.CurrentItemsContainer != null)
            {
                SetContainerFromCurrentStateService();
            }
        }

        #endregion
    }
}
