/*
 * Drives the gallery's status bar: the asset count before and after filtering, how many files are
 * selected, and the name, size and last-access date of the last selected element. Selection
 * changes come from the items-selection event, which moves change subscriptions to the newly shown
 * item and then raises notifications for the derived properties. A pipeline replacement arrives as
 * a mediator message, and later collection changes on its first and final filtering stages
 * re-raise the count text on the dispatcher. Details-panel visibility is mirrored with the shared
 * UIState and saved through the settings manager.
 */
using Connecter.Composition;
using Connecter.Messaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using sybelio.Presentation.WPF.Commands;
using sybelio.ComponentModel;
using sybelio.Diagnostics;
using sybelio.IO;

namespace Connecter.ViewModels
{
    /// <summary>
    /// MEF exports one shared instance under this view-model name, so every consumer binds to the
    /// same status-bar state.
    /// </summary>
    [ExportViewModel("GalleryStatusBarViewModel")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class GalleryStatusBarViewModel : BaseViewModel
    {
        private readonly IDispatcherService mDispatcher;
        private readonly IItemsSelection mItemsSelection;
        private readonly ISettingsManager mSettingsManager;
        /// <summary>
        /// The item whose size and date are shown; for a selected stack it is the stack's first
        /// item. The selection handler unsubscribes from it before a new one is chosen.
        /// </summary>
        private IBaseItem mLastSelectedItem;
        /// <summary>
        /// Pipeline whose filtering stages drive ItemsCountText; null until the first
        /// pipeline-changed message arrives, which makes the count text empty.
        /// </summary>
        private ItemsViewPipeline mCurrentItemsViewPipeline;
        private string mSelectedItemName;
        private string mSelectedItemSizeText;
        private string mSelectedItemLastAccessDateText;
        private bool mIsStatusBarVisible;

        public int SelectedItemsCount
        {
            get
            {
                return mItemsSelection.AllSelectedObjectsCount;
            }
        }

        /// <summary>
        /// Compares the count entering the first filtering stage with the count leaving the final
        /// one. Example: 10 in and 10 out gives "10 ASSETS", and 10 in and 3 out gives "SHOWING 3
        /// OF 10 ASSETS (7 FILTERED)".
        /// </summary>
        public string ItemsCountText
        {
            get
            {
                if (mCurrentItemsViewPipeline == null)
                {
                    return string.Empty;
                }
                else
                {
                    int unfilteredCount = mCurrentItemsViewPipeline.FirstItemsFilteringStage.Count;
                    int filteredCount = mCurrentItemsViewPipeline.FinalItemsFilteringStage.Count;

                    var sb = new StringBuilder();

                    if (filteredCount == unfilteredCount)
                    {
                        if (filteredCount == 1)
                        {
                            sb.Append("1 ASSET");
                        }
                        else
                        {
                            sb.AppendFormat("{0} ASSETS", filteredCount);
                        }
                    }
                    else
                    {
                        sb.AppendFormat("SHOWING {0}", filteredCount);
                        sb.AppendFormat(" OF {0} ASSET", unfilteredCount);
                        // The plural suffix is added only above one, so 1 of 10 reads "SHOWING 1
                        // OF 10 ASSET (9 FILTERED)" and 0 of 10 reads "SHOWING 0 OF 10 ASSET (10
                        // FILTERED)".
                        if (filteredCount > 1)
                        {
                            sb.Append("S");
                        }
                        sb.AppendFormat(" ({0} FILTERED)", unfilteredCount - filteredCount);
                    }

                    return sb.ToString();
                }
            }
        }

        /// <summary>
        /// Counts files, not selected objects: a selected stack contributes every one of its items.
        /// </summary>
        public string SelectedItemsText
        {
            get
            {
                if (mItemsSelection.AllSelectedObjectsCount == 0)
                {
                    return string.Empty;
                }
                else if (mItemsSelection.AllSelectedObjectsCount == 1)
                {
                    if (mItemsSelection.SelectedItemsCount == 1)
                    {
                        return "1 file selected";
                    }
                    else
                    {
                        return string.Format("{0} files selected", mItemsSelection.SelectedStacks.First().Items.Count);
                    }
                }
                else
                {

                    // Several objects are selected: the loose items plus every item of every
                    // selected stack. For example, 2 items and a stack of 5 give "7 files
                    // selected".
                    int count = mItemsSelection.SelectedItemsCount;

                    if (mItemsSelection.SelectedStacksCount > 0)
                    {
                        foreach (var stack in mItemsSelection.SelectedStacks)
                        {
                            count += stack.Items.Count;
                        }
                    }

                    return string.Format("{0} files selected", count);
                }
            }
        }

        public string SelectedItemName
        {
            get
            {
                return mSelectedItemName;
            }
            set
            {
                if (mSelectedItemName == value)
                {
                    return;
                }

                mSelectedItemName = value;
                OnPropertyChanged("SelectedItemName");
            }
        }

        public string SelectedItemSizeText
        {
            get
            {
                return mSelectedItemSizeText;
            }
            set
            {
                if (mSelectedItemSizeText == value)
                {
                    return;
                }

                mSelectedItemSizeText = value;
                OnPropertyChanged("SelectedItemSizeText");
            }
        }

        public string SelectedItemLastAccessDateText
        {
            get
            {
                return mSelectedItemLastAccessDateText;
            }
            set
            {
                if (mSelectedItemLastAccessDateText == value)
                {
                    return;
                }

                mSelectedItemLastAccessDateText = value;
                OnPropertyChanged("SelectedItemLastAccessDateText");
            }
        }

        public bool IsStatusBarVisible
        {
            get
            {
                return mIsStatusBarVisible;
            }
            // If writing IsFileDetailsPanelVisible raises UIState's PropertyChanged, the handler
            // at the end of the class sets this property to the same value. This guard then
            // returns at once, so the two cannot keep calling each other.
            set
            {
                if (mIsStatusBarVisible == value)
                {
                    return;
                }

                mIsStatusBarVisible = value;
                OnPropertyChanged("IsStatusBarVisible");

                UIState.Instance.IsFileDetailsPanelVisible = value;
            }
        }

        /// <summary>
        /// Collapsed unless exactly one object is selected. It is also collapsed when that single
        /// item, or any item of that single stack, is flagged as missing in the file system.
        /// </summary>
        public Visibility FolderButtonVisibility
        {
            get
            {
                if (mItemsSelection.AllSelectedObjectsCount != 1)
                {
                    return Visibility.Collapsed;
                }
                else if (mItemsSelection.SelectedItemsCount == 1)
                {
                    var firstItem = mItemsSelection.SelectedItems.First();
                    if (firstItem.Result.IsFileMissingInFS)
                    {
                        return Visibility.Collapsed;
                    }
                }
                else if (mItemsSelection.SelectedStacksCount == 1)
                {
                    if (mItemsSelection.SelectedStacks.First().Items.Any(r => r.Result.IsFileMissingInFS))
                    {
                        return Visibility.Collapsed;
                    }
                }

                return Visibility.Visible;
            }
        }

        public DelegateCommand ToggleShowFileDetailsCommand
        {
            get;
            private set;
        }

        private void ToggleShowFileDetailsCommandAction()
        {
            IsStatusBarVisible = !IsStatusBarVisible;
        }

        /// <summary>
        /// MEF calls this constructor with the imported services. The selection event, the three
        /// mediator messages and UIState are subscribed here, once per shared instance.
        /// </summary>
        [ImportingConstructor]
        public GalleryStatusBarViewModel(
            IDispatcherService dispatcher,
            IMessageMediator messageMediator,
            ICurrentStateService currentStateService,
            ISettingsManager settingsManager)
        {
            mDispatcher = dispatcher;
            mSettingsManager = settingsManager;
            mItemsSelection = currentStateService.ItemsSelection;
            mItemsSelection.ItemsSelectionChanged += OnItemsSelectionChangedEventHandler;

            ToggleShowFileDetailsCommand = new DelegateCommand(ToggleShowFileDetailsCommandAction);

            messageMediator.RegisterHandler<ItemsViewPipeline>("ItemsViewPipelineChanged", OnItemsViewPipelineChangedMessageHandler);
            messageMediator.RegisterHandler("ApplicationFullyInitializedMessage", OnApplicationFullyInitializedMessageHandler);
            messageMediator.RegisterHandler("ApplicationIsShuttingDownMessage", OnApplicationIsShuttingDownMessageHandler);

            UIState.Instance.PropertyChanged += OnUIInstancePropertyChangedEventHandler;
        }

        /// <summary>
        /// Raises notifications for every value derived from the selection. Size and date are
        /// recomputed into their backing fields, whose setters notify only when the text actually
        /// changes.
        /// </summary>
        private void RefreshProperties()
        {
            OnPropertyChanged("SelectedItemsCount");
            OnPropertyChanged("ItemsCountText");
            OnPropertyChanged("SelectedItemsText");

            RefreshSelectedItemSizeText();
            RefreshSelectedItemLastAccessDateText();

            OnPropertyChanged("FolderButtonVisibility");
        }

        /// <summary>
        /// Queued at ApplicationIdle priority, so the count text is re-read after pending
        /// higher-priority dispatcher work rather than inside the collection-change notification
        /// itself.
        /// </summary>
        private void RefreshItemsCountText()
        {
            mDispatcher.BeginInvoke(() => OnPropertyChanged("ItemsCountText"), DispatcherPriority.ApplicationIdle);
        }

        private void RefreshSelectedItemSizeText()
        {
            if (mLastSelectedItem == null)
            {
                SelectedItemSizeText = string.Empty;
            }
            else
            {
                SelectedItemSizeText = FileUtils.GetSizeReadable(mLastSelectedItem.FileDescription.Size, SuffixMode.Short);
            }
        }

        private void RefreshSelectedItemLastAccessDateText()
        {
            if (mLastSelectedItem == null)
            {
                SelectedItemLastAccessDateText = string.Empty;
            }
            else
            {
                // Formats the date as a two-digit day, an abbreviated month name and a four-digit
                // year under the current culture, then upper-cases it to match the status bar's
                // capitals.
                SelectedItemLastAccessDateText = mLastSelectedItem.FileDescription.LastAccessedTime.ToString("dd MMM yyyy").ToUpper();
            }
        }

        /// <summary>
        /// Sets the displayed name and picks the item used for size and date: a stack shows its
        /// title and its first item, and a single result shows its own file name. It then
        /// subscribes to that item and its file description, so that later renames, missing-file
        /// flags, size changes and date changes reach the status bar.
        /// </summary>
        private void ShowElement(IItemsSupplyElement lastSelectedElement)
        {
            if (lastSelectedElement.Type == ItemsSupplyElementType.Stack) // Single Stack
            {
                var stack = (ItemsStack)lastSelectedElement;
                SelectedItemName = stack.Title;

                var resultItem = stack.Items.FirstOrDefault();
                if (resultItem != null)
                {
                    mLastSelectedItem = resultItem.Result;
                }
            }
            else
            {
                var resultItem = (ItemSupplyResult)lastSelectedElement;
                mLastSelectedItem = resultItem.Result;
                SelectedItemName = mLastSelectedItem.FileName.Value;
            }

            mLastSelectedItem.PropertyChanged += OnSelectedItemPropertyChangedEventHandler;
            mLastSelectedItem.FileDescription.PropertyChanged += OnSelectedItemFileDescriptionropertyChangedEventHandler;
        }

        /// <summary>
        /// Restores the stored details-panel visibility once the application has finished
        /// initialising.
        /// </summary>
        private void OnApplicationFullyInitializedMessageHandler()
        {
            // Through the setter, so the details panel is shown or hidden as stored.
            IsStatusBarVisible = mSettingsManager.ShowDetailsPanel;
        }

        /// <summary>
        /// Writes the current visibility back to settings; a failure is logged and shutdown
        /// continues.
        /// </summary>
        private void OnApplicationIsShuttingDownMessageHandler()
        {
            try
            {
                mSettingsManager.ShowDetailsPanel = IsStatusBarVisible;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while saving settings");
            }
        }

        /// <summary>
        /// Moves the collection-change subscriptions from the previous pipeline to the new one
        /// before refreshing, so the stages of a replaced pipeline no longer trigger count updates.
        /// A null pipeline leaves nothing subscribed.
        /// </summary>
        private void OnItemsViewPipelineChangedMessageHandler(ItemsViewPipeline pipeline)
        {
            var previousPipeline = mCurrentItemsViewPipeline;
            mCurrentItemsViewPipeline = pipeline;

            if (previousPipeline != null)
            {
                previousPipeline.FirstItemsFilteringStage.CollectionChanged -= OnItemViewPipelineStageItemsCollectionChangedEventHandler;
                previousPipeline.FinalItemsFilteringStage.CollectionChanged -= OnItemViewPipelineStageItemsCollectionChangedEventHandler;
            }

            if (mCurrentItemsViewPipeline != null)
            {
                mCurrentItemsViewPipeline.FirstItemsFilteringStage.CollectionChanged += OnItemViewPipelineStageItemsCollectionChangedEventHandler;
                mCurrentItemsViewPipeline.FinalItemsFilteringStage.CollectionChanged += OnItemViewPipelineStageItemsCollectionChangedEventHandler;
            }

            RefreshItemsCountText();
        }

        /// <summary>
        /// Runs on every selection change. The old item is unsubscribed first; otherwise each new
        /// selection would add handlers to items that are no longer shown.
        /// </summary>
        private void OnItemsSelectionChangedEventHandler(object sender, ItemsSelectionChangedEventArgs e)
        {
            try
            {
                if (mLastSelectedItem != null)
                {
                    mLastSelectedItem.PropertyChanged -= OnSelectedItemPropertyChangedEventHandler;
                    mLastSelectedItem.FileDescription.PropertyChanged -= OnSelectedItemFileDescriptionropertyChangedEventHandler;
                }

                var lastSelectedElement = mItemsSelection.LastSelectedElement;
                if (lastSelectedElement == null)
                {
                    SelectedItemName = string.Empty;
                }
                else
                {
                    ShowElement(lastSelectedElement);
                }

                // Runs after ShowElement so that size and date are read from the newly chosen
                // item.
                RefreshProperties();
            }
            catch (Exception ex)
            {
                // Any failure while refreshing is logged on a thread-pool task and is not rethrown
                // to whoever raised the selection event.
                Task.Run(() => { Log.Error(ex, "Error while refreshing items"); });
            }
        }

        private void OnItemViewPipelineStageItemsCollectionChangedEventHandler(object sender, NotifyCollectionChangedEventArgs e)
        {
            RefreshItemsCountText();
        }

        /// <summary>
        /// Only a rename or a change of the missing-file flag affects what is shown; each one
        /// raises its notification later, at idle priority on the dispatcher.
        /// </summary>
        private void OnSelectedItemPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FileName")
            {
                mDispatcher.BeginInvoke(() =>
                {
                    OnPropertyChanged("SelectedItemName");
                }, DispatcherPriority.ApplicationIdle);
            }
            else if (e.PropertyName == "IsFileMissingInFS")
            {
                mDispatcher.BeginInvoke(() =>
                {
                    OnPropertyChanged("FolderButtonVisibility");
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Reacts only to size and last-access-time changes of the shown item's file description,
        /// and raises the matching notification at idle priority.
        /// </summary>
        private void OnSelectedItemFileDescriptionropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == FileDescriptionProperties.Size)
            {
                mDispatcher.BeginInvoke(() =>
                {
                    OnPropertyChanged("SelectedItemSizeText");
                }, DispatcherPriority.ApplicationIdle);
            }
            else if (e.PropertyName == FileDescriptionProperties.LastAccessedTime)
            {
                mDispatcher.BeginInvoke(() =>
                {
                    OnPropertyChanged("SelectedItemLastAccessDateText");
                }, DispatcherPriority.ApplicationIdle);
            }
        }

        /// <summary>
        /// Keeps this view model in step when other code changes the shared panel visibility.
        /// </summary>
        private void OnUIInstancePropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsFileDetailsPanelVisible")
            {
                IsStatusBarVisible = UIState.Instance.IsFileDetailsPanelVisible;
            }
        }
    }
}
