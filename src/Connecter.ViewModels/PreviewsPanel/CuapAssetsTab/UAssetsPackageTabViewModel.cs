/*
 * Provides the previews tab that lists the assets inside a selected cuap file. The tab is offered
 * only when exactly one item is selected and that item is a cuap file. When a session starts, the
 * tab asks the package service for the file's entries, holding the shared operations lock and a
 * new cancellation token. It then fills mItems with one view model per entry and selects the
 * first. Ending a session clears the list and cancels the operation, and disabling the tab also
 * cancels. A file missing from the file system, or content not available on disk, shows a friendly
 * message instead of a list.
 */
using sybelio.Diagnostics;
using Connecter.IO;
using Connecter.Messaging;
using Connecter.Services;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Connecter.ViewModels.PreviewsPanel.CuapAssetsTab
{
    internal class UAssetsPackageTabViewModel : AssetsTabPreviewsPanelViewModelBase<UAssetInfoViewModel>, IUAssetsPackageTabViewModel
    {
        internal IDispatcherService Dispatcher { get; private set; }

        internal IItemTypeSystem ItemTypeSystem { get; private set; }

        internal IUAssetsPackagesService UAssetsPackagesService { get; private set; }

        protected override string IconID
        {
            get
            {
                return "FileIconGeometry";
            }
        }

        public override string ToolTip
        {
            get
            {
                return "Unreal Package Assets";
            }
        }

        public UAssetsPackageTabViewModel(
            IDispatcherService dispatcher,
            IItemTypeSystem itemTypeSystem, 
            ICurrentStateService stateService,
            IUAssetsPackagesService uAssetsPackagesService) : base(stateService)
        {
            Dispatcher = dispatcher;
            ItemTypeSystem = itemTypeSystem;
            UAssetsPackagesService = uAssetsPackagesService;
        }
        
        /// <summary>
        /// This uses the same availability test as OnStartSession, so whenever the tab reports
        /// itself as available, starting a session will load the package.
        /// </summary>
        protected override TabViewModelStatus GetStatusForSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            if (IsAvailableFor(selectionSnapshot))
                return TabViewModelStatus.WithRelevance(20f);

            return TabViewModelStatus.NotAvailabe;
        }

        protected override void OnDisabled()
        {
            base.OnDisabled();
            // Cancelling here lets a package read that is still running stop once the tab is
            // disabled.
            CancelCurrentOperation();
        }

        /// <summary>
        /// Because this method is async void, no caller can observe its exceptions, so every
        /// failure must be caught inside it.
        /// </summary>
        protected override async void OnStartSession(ItemsSelectionSnapshot selectionSnapshot)
        {
            base.OnStartSession(selectionSnapshot);

            try
            {
                // Intentionally NON blocking. We don't wait for this task to complete
                if (IsAvailableFor(selectionSnapshot))
                    await LoadAssetsAsync(selectionSnapshot.LastSelectedItem);
            }
            catch (OperationCanceledException)
            {
                // Do nothing, the task has issued a cancellation.
            }
            catch (Exception ex)
            {
                // Logging is handed to a thread-pool task, and the handler returns without waiting
                // for it.
                Task.Run(() =>
                    Log.Error(ex, "Error while loading assets from cuap"));
            }
        }

        protected override void OnEndSession()
        {
            base.OnEndSession();

            ClearItems();
            CancelCurrentOperation();
        }

        /// <summary>
        /// This is left empty on purpose: selection changes during a session do not reload
        /// anything, and only a new session reads the package.
        /// </summary>
        protected override void OnSelectedItemsCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
        }

        private async Task LoadAssetsAsync(IBaseItem item)
        {
            // A missing file shows the message without calling the service or creating a token
            // source.
            if (item.IsFileMissingInFS)
            {
                FriendlyStateViewModel.Show(IconID, "Nothing to see here");
            }
            else
            {
                // A new source is created for every load and stored in the field, replacing any
                // earlier one.
                mCancellationTokenSource = new CancellationTokenSource();
                CancellationToken cancellation = mCancellationTokenSource.Token;
                
                // The lock makes loads run one at a time, so a new session waits for the previous
                // load to release it. The wait itself can also be cancelled.
                using (await mOperationsLock.AcquireLockAsync(cancellation))
                    await LoadAssetsNonLockingAsync(item, cancellation).ConfigureAwait(false);
            }
        }

        private async Task LoadAssetsNonLockingAsync(IBaseItem item, CancellationToken cancellation)
        {
            var result = await UAssetsPackagesService.ReadEntriesAsync(item.FilePath, cancellation);
            // Any status other than these two leaves the list empty and shows no message.
            switch (result.Status)
            {
                case ReadUAssetPackageMetadataStatus.Successful:
                    LoadEntries(item, result.Entries);
                    break;
                case ReadUAssetPackageMetadataStatus.ContentNotAvailableOnDisk:
                    FriendlyStateViewModel.Show(IconID, "The content of the asset is not available on disk");
                    break;
            }
        }

        private void LoadEntries(
            IBaseItem item,
            IEnumerable<IUAssetsPackageEntry> entries)
        {
            foreach (var entry in entries)
                mItems.Add(new UAssetInfoViewModel(this, item, entry.FileName, entry.RelativeFilePath));

            // The item selected is the first one in the collection view's order.
            if (mItems.Any())
                ((UAssetInfoViewModel) mItemsCollectionView.GetItemAt(0)).IsSelected = true;
        }

        /// <summary>
        /// Selecting several items makes the tab unavailable, even if one of them is a cuap file.
        /// </summary>
        private bool IsAvailableFor(ItemsSelectionSnapshot selectionSnapshot)
        {
            return selectionSnapshot.HasSignleSelectedItemOnly &&
                   selectionSnapshot.FirstSelectedItem.IsCuapFile();
        }
    }
}
