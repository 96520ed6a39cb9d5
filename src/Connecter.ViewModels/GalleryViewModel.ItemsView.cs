using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Connecter.ViewModels
{
    /// <summary>
    /// The gallery as the application's items view (IItemsView): the visible items are the tiles of
    /// the current pipeline's last stage, the selection is the gallery's ItemsSelection, and a supply
    /// is one pipeline run, from the pipeline made for a new items container until its operations
    /// have finished.
    /// </summary>
    internal partial class GalleryViewModel
    {
        private bool mHasVisibleItems;

        #region IItemsView state

        public bool HasVisibleItems => Items != null && Items.Any();

        /// <summary>
        /// The items shown, a stack counting every item it holds.
        /// </summary>
        public int VisibleItemsCount => Items == null ? 0 : Items.Sum(vm => vm.GetSupplyResults().Count);

        /// <summary>
        /// True while one of the pipeline's filtering stages still has work running or queued.
        /// </summary>
        public bool IsFilteringItems
        {
            get
            {
                var pipeline = CurrentPipeline;
                return pipeline != null &&
                    (pipeline.FirstItemsFilteringStage.HasRunningOperations ||
                     pipeline.SecondItemsFilteringStage.HasRunningOperations ||
                     pipeline.FinalItemsFilteringStage.HasRunningOperations);
            }
        }

        /// <summary>
        /// The supply is the pipeline run that IsLoading follows.
        /// </summary>
        public bool IsSupplying => IsLoading;

        public event EventHandler SupplyStarted;
        public event EventHandler IsLoadingChanged;
        public event EventHandler VisibleItemsChanged;
        public event EventHandler HasVisibleItemsChanged;
        public event EventHandler IsFilteringItemsChanged;
        public event ItemsSelectionChangingEventHandler SelectionChanging;
        public event ItemsSelectionChangedEventHandler SelectionChanged;

        #endregion

        #region IItemsView items

        public IEnumerable<IBaseItem> GetVisibleItems()
        {
            if (Items == null)
                return Enumerable.Empty<IBaseItem>();
            return Items.SelectMany(vm => vm.GetSupplyResults()).Select(r => r.Result).ToArray();
        }

        public IEnumerable<IBaseItem> GetSelectedItems()
        {
            return SelectionViewModel.GetSelectedItems();
        }

        public bool IsItemVisible(IBaseItem item)
        {
            return Items != null && Items.Any(vm => vm.ContainsItem(item));
        }

        /// <summary>
        /// Focuses the tile that shows the item (its stack, when stacked) and scrolls it into view;
        /// false when no tile shows it.
        /// </summary>
        public bool Focus(IBaseItem item)
        {
            var viewModel = Items?.FirstOrDefault(vm => vm.ContainsItem(item));
            if (viewModel == null)
                return false;

            mFocusItemRequest.Raise(viewModel);
            EnsureViewModelIsVisible(viewModel);
            return true;
        }

        #endregion

        #region IItemsView selection

        public ItemsSelectionSnapshot GetSelectionSnapshot()
        {
            return ItemsSelection.GetSnapshot();
        }

        public void SelectItem(IBaseItem item)
        {
            SelectItems(new[] { item });
        }

        public void SelectItems(IEnumerable<IBaseItem> items)
        {
            var itemsSet = new HashSet<IBaseItem>(items);
            SelectTiles(vm => vm.GetSupplyResults().Any(r => itemsSet.Contains(r.Result)));
        }

        public void SelectItemWithPath(FilePath filePath)
        {
            SelectTiles(vm => vm.ContainsItemWithPath(filePath));
        }

        public void SelectItemWithPaths(IEnumerable<FilePath> filePaths)
        {
            var paths = filePaths.ToList();
            SelectTiles(vm => paths.Any(vm.ContainsItemWithPath));
        }

        /// <summary>
        /// Selects again the tiles of the snapshot's items and stacks, in the order they were
        /// selected, so the last one is marked last selected again.
        /// </summary>
        public void RestoreSelection(ItemsSelectionSnapshot selectionSnapshot)
        {
            var tilesByElement = new Dictionary<IItemsSupplyElement, GalleryItemViewModelBase>();
            foreach (var vm in Items ?? Enumerable.Empty<GalleryItemViewModelBase>())
            {
                if (vm.SupplyElement != null && !tilesByElement.ContainsKey(vm.SupplyElement))
                    tilesByElement.Add(vm.SupplyElement, vm);
            }

            var tiles = new List<GalleryItemViewModelBase>();
            foreach (var element in selectionSnapshot.SelectedElements)
            {
                GalleryItemViewModelBase vm;
                if (tilesByElement.TryGetValue(element, out vm) && !tiles.Contains(vm))
                    tiles.Add(vm);
            }
            SetTilesSelection(tiles);
        }

        /// <summary>
        /// Asks the view to select every tile, as Ctrl+A does.
        /// </summary>
        public void SelectAllItems()
        {
            mSelectAllItemsRequest.Raise();
        }

        private void SelectTiles(Func<GalleryItemViewModelBase, bool> predicate)
        {
            SetTilesSelection(Items == null ? new List<GalleryItemViewModelBase>() : Items.Where(predicate).ToList());
        }

        /// <summary>
        /// Selects the tiles and, like type-ahead, focuses the last one and brings it into view.
        /// </summary>
        private void SetTilesSelection(List<GalleryItemViewModelBase> tiles)
        {
            SelectionViewModel.SetSelection(tiles);
            var last = tiles.LastOrDefault();
            if (last != null)
            {
                mFocusItemRequest.Raise(last);
                EnsureViewModelIsVisible(last);
            }
        }

        #endregion

        #region Pipeline and selection events

        private void SubscribeToPipelineStages(ItemsViewPipeline pipeline)
        {
            pipeline.ItemsToViewModelsStage.ItemsChanged += OnPipelineItemsChangedEventHandler;
            pipeline.FirstItemsFilteringStage.OperationsFinished += OnFilteringStageOperationsFinishedEventHandler;
            pipeline.SecondItemsFilteringStage.OperationsFinished += OnFilteringStageOperationsFinishedEventHandler;
            pipeline.FinalItemsFilteringStage.OperationsFinished += OnFilteringStageOperationsFinishedEventHandler;
        }

        private void UnsubscribeFromPipelineStages(ItemsViewPipeline pipeline)
        {
            pipeline.ItemsToViewModelsStage.ItemsChanged -= OnPipelineItemsChangedEventHandler;
            pipeline.FirstItemsFilteringStage.OperationsFinished -= OnFilteringStageOperationsFinishedEventHandler;
            pipeline.SecondItemsFilteringStage.OperationsFinished -= OnFilteringStageOperationsFinishedEventHandler;
            pipeline.FinalItemsFilteringStage.OperationsFinished -= OnFilteringStageOperationsFinishedEventHandler;
        }

        /// <summary>
        /// A new pipeline starts a supply with no tiles yet.
        /// </summary>
        private void OnPipelineCreated(bool wasFilteringItems)
        {
            if (CurrentPipeline != null)
            {
                SupplyStarted?.Invoke(this, EventArgs.Empty);
            }
            if (wasFilteringItems != IsFilteringItems)
            {
                IsFilteringItemsChanged?.Invoke(this, EventArgs.Empty);
            }
            RaiseVisibleItemsChanged();
        }

        private void OnPipelineItemsChangedEventHandler(object sender, EventArgs e)
        {
            RaiseVisibleItemsChanged();
        }

        /// <summary>
        /// A filtering stage that finishes was filtering; once none of them is, filtering has ended.
        /// </summary>
        private void OnFilteringStageOperationsFinishedEventHandler(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(() =>
            {
                if (!IsFilteringItems)
                {
                    IsFilteringItemsChanged?.Invoke(this, EventArgs.Empty);
                }
            });
        }

        private void RaiseVisibleItemsChanged()
        {
            VisibleItemsChanged?.Invoke(this, EventArgs.Empty);

            var hasVisibleItems = HasVisibleItems;
            if (mHasVisibleItems != hasVisibleItems)
            {
                mHasVisibleItems = hasVisibleItems;
                HasVisibleItemsChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void OnItemsSelectionChangingEventHandler(object sender, ItemsSelectionChangingEventArgs e)
        {
            SelectionChanging?.Invoke(this, e);
        }

        private void OnItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(this, e);
        }

        #endregion
    }
}
