/*
 * Holds the state that a gallery view binds to for one item tile: selection flags, tooltip,
 * version-control status, and file format and renderer text, with most setters raising change
 * notification only when the value actually changes. Concrete item types supply file data,
 * thumbnails and supply results through the abstract members. Shared context such as thumbnail
 * size, selection count, drag-drop packaging and context menu commands is read from the containing
 * gallery view model. File changes are debounced by a one-second delay before the thumbnail and
 * version-control status are reloaded. The version-control status manager is created with the item
 * and disposed with it.
 */
namespace Connecter.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using sybelio.Presentation.WPF.Commands;
    using Gallery;
    using Model;
    using Model.Items;
    using IO;
    using Model.BusinessObjects;
    using Windows;

    internal abstract class GalleryItemViewModelBase : PreviewContainingViewModelBase, IGalleryItemViewModel, ISortableItem, IContainVersionControlStatusViewModel
    {
        public IItemsSupplyElement SupplyElement { get; private set; }
        /// <summary>
        /// Owning gallery. The constructor reads its workflow container and version-control system,
        /// so it must not be null.
        /// </summary>
        protected readonly GalleryViewModel mContainingVM;
        private readonly ItemViewModelVersionControlStatusManager mVersionControlStatusManager;
        /// <summary>
        /// Token source for the latest pending one-second delay after a file change; null when no
        /// delay is pending.
        /// </summary>
        private CancellationTokenSource mLastWriteTimeTokenSource;

        /// <summary>
        /// Explicit interface mapping so sorting reads the same abstract path that subclasses
        /// provide.
        /// </summary>
        FilePath ISortableItem.FilePath => FilePath;

        public int SelectedItemsCount => mContainingVM.ItemsSelection.SelectedElements.Count;

        public bool IsInitialized { get; protected set; }

        /// <summary>
        /// Starts as an empty list rather than null, so bindings can enumerate it before the first
        /// status refresh.
        /// </summary>
        private IReadOnlyList<StatusDetails> mVersionStatuses = ImmutableArray<StatusDetails>.Empty;
        private bool mIslastSelected;
        private bool mIsSelected;
        private bool mIsShowingGalleryItemTooltip;
        private TooltipData mTooltipData;
        protected ushort mItemTypeId;
        private bool mIsMouseOver;
        private bool mIsProcessing;
        private GalleryItemVersionControlStatus mVersionControlStatus;
        private string mFileFormat;
        private string mFileRendererToolTip;
        private string mFileRenderer;

        public bool IsLastSelected
        {
            get { return mIslastSelected; }
            set
            {
                if (mIslastSelected == value)
                    return;

                mIslastSelected = value;
                OnPropertyChanged("IsLastSelected");
            }
        }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (mIsSelected == value)
                    return;

                // The IsSelected notification is raised before the follow-up change to
                // IsLastSelected.
                mIsSelected = value;
                OnPropertyChanged("IsSelected");

                OnIsSelectedChanged(value);
            }
        }

        /// <summary>
        /// Deselecting also clears IsLastSelected, so an unselected item is never flagged as last
        /// selected. Selecting leaves IsLastSelected unchanged.
        /// </summary>
        private void OnIsSelectedChanged(bool newvalue)
        {
            if (!newvalue)
                IsLastSelected = false;
        }

        public bool IsShowingGalleryItemTooltip
        {
            get { return mIsShowingGalleryItemTooltip; }
            set
            {
                if (mIsShowingGalleryItemTooltip == value)
                    return;

                mIsShowingGalleryItemTooltip = value;
                OnPropertyChanged("IsShowingGalleryItemTooltip");
            }
        }

        public TooltipData TooltipData
        {
            get { return mTooltipData; }
            set
            {
                if (mTooltipData == value)
                    return;

                mTooltipData = value;
                OnPropertyChanged("TooltipData");
            }
        }

        public DelegateCommand CloseTooptipCommand { get; private set; }

        /// <summary>
        /// Hides the tooltip locally first and then lets the subclass send its closed message.
        /// </summary>
        private void CloseTooptipCommandAction()
        {
            HideTooltip();
            SendTooltipClosedMessage();
        }

        public ushort ItemTypeId
        {
            get { return mItemTypeId; }
            protected set
            {
                if (mItemTypeId == value)
                    return;

                // Unlike the other properties, this one also raises PropertyChanging before the
                // field is overwritten.
                OnPropertyChanging("ItemTypeId");
                mItemTypeId = value;
                OnPropertyChanged("ItemTypeId");
            }
        }

        public abstract GalleryItemViewType ViewType { get; }
        /// <summary>
        /// Forwards the gallery's thumb size. This item raises no change notification when that
        /// size changes.
        /// </summary>
        public GalleryThumbSize Size
        {
            get { return mContainingVM.ThumbSize; }
        }

        public bool IsMouseOver
        {
            get { return mIsMouseOver; }
            // Raises no PropertyChanged. It only calls the virtual hook, which subclasses override
            // to react.
            set
            {
                if (mIsMouseOver == value)
                    return;

                mIsMouseOver = value;
                OnIsMouseOverChanged();
            }
        }

        public bool IsProcessing
        {
            get { return mIsProcessing; }
            set
            {
                if (mIsProcessing == value)
                    return;

                mIsProcessing = value;
                OnPropertyChanged("IsProcessing");
            }
        }

        public GalleryItemVersionControlStatus VersionControlStatus
        {
            get { return mVersionControlStatus; }
            set
            {
                if (mVersionControlStatus == value)
                    return;

                mVersionControlStatus = value;
                OnPropertyChanged("VersionControlStatus");
            }
        }

        public IReadOnlyList<StatusDetails> VersionStatuses
        {
            get { return mVersionStatuses; }
            // There is no equality check here, so every assignment raises a notification, even
            // when the same list is assigned again.
            set
            {
                mVersionStatuses = value;
                OnPropertyChanged("VersionStatuses");
            }
        }

        public string FileFormat
        {
            get { return mFileFormat; }
            set
            {
                if (String.Equals(mFileFormat, value))
                    return;

                mFileFormat = value;
                OnPropertyChanged("FileFormat");
            }
        }

        public string FileRendererToolTip
        {
            get { return mFileRendererToolTip; }
            set
            {
                if (mFileRendererToolTip == value)
                    return;

                mFileRendererToolTip = value;
                OnPropertyChanged("FileRendererToolTip");
            }
        }

        public string FileRenderer
        {
            get { return mFileRenderer; }
            set
            {
                if (String.Equals(mFileRenderer, value))
                    return;

                mFileRenderer = value;
                OnPropertyChanged("FileRenderer");
            }
        }

        internal abstract String Extension { get; }
        internal abstract FilePath FilePath { get; }
        public abstract float SearchRelevance { get; }

        public abstract int ItemsCount { get; }
        public abstract long ItemSize { get; }
        public abstract DateTime CreationTime { get; }
        public abstract DateTime LastWriteTime { get; }
        public abstract DateTime LastAccessedTime { get; }
        public abstract bool ShowSubstanceLogo { get; }
        internal abstract bool ContainsMixedItemTypes { get; }
        public abstract bool CanDragDrop { get; }

        /// <summary>
        /// The tooltip starts as TooltipData.Empty, set on the field directly so that no
        /// notification is raised during construction.
        /// </summary>
        public GalleryItemViewModelBase(GalleryViewModel containgVM, IItemsSupplyElement supplyElement)
        {
            mContainingVM = containgVM;
            SupplyElement = supplyElement;
            mTooltipData = TooltipData.Empty;
            CloseTooptipCommand = new DelegateCommand(CloseTooptipCommandAction);
            mVersionControlStatusManager = new ItemViewModelVersionControlStatusManager(this, containgVM.WorkflowsContainer, containgVM.VersionControlSystem);
        }

        public ItemsContextMenuCommandContext GetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext executionContext)
        {
            return mContainingVM.GetContextMenuCommandContext(this, executionContext);
        }

        /// <summary>
        /// Packages the whole gallery selection, not just this item. Entries that are not
        /// GalleryItemViewModelBase are skipped, and each item can contribute several results. For
        /// example, two selected items with 1 and 3 supply results give 4 dragged items.
        /// </summary>
        public DataObject GetDragData()
        {
            var items = mContainingVM.SelectedItems
                .OfType<GalleryItemViewModelBase>()
                .SelectMany(vm => vm.GetSupplyResults())
                .Select(vm => vm.Result)
                .ToArray();

            var dataObject = mContainingVM.DragDropDataObjectManager.CreateDataObject(items);

            return dataObject;
        }

        public virtual void EnterDropMode(IDataObject data)
        {
        }

        public virtual void LeaveDropMode()
        {
        }

        /// <summary>
        /// Null by default. Subclasses that accept drops override this together with the enter and
        /// leave methods.
        /// </summary>
        public virtual DropFeedbackInfo GetDropFeedback(ModifierKeys modifierKeys)
        {
            return null;
        }

        /// <summary>
        /// The base returns false for every input hook. Subclasses override only the ones they
        /// handle.
        /// </summary>
        public virtual bool OnKeyDown(KeyEventArgs e)
        {
            return false;
        }

        public virtual bool OnKeyUp(KeyEventArgs e)
        {
            return false;
        }

        public virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
        }

        public virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
        }

        public virtual bool OnMouseWheel(MouseWheelEventArgs e)
        {
            return false;
        }

        public virtual void OnMouseMiddleButtonDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// The data is assigned before the flag, so the tooltip already holds the new content when
        /// it becomes visible.
        /// </summary>
        public void ShowTooltip(TooltipData tooltipData)
        {
            TooltipData = tooltipData;
            IsShowingGalleryItemTooltip = true;
        }

        /// <summary>
        /// The flag is cleared before the data is reset to Empty.
        /// </summary>
        public void HideTooltip()
        {
            IsShowingGalleryItemTooltip = false;
            TooltipData = TooltipData.Empty;
        }

        public virtual void HandleChangedInFS()
        {
        }

        /// <summary>
        /// Does nothing when no delay is pending. Setting the field to null means a second call
        /// also does nothing.
        /// </summary>
        private void CancelLastWriteTimeActions()
        {
            if (mLastWriteTimeTokenSource != null)
            {
                mLastWriteTimeTokenSource.Cancel();
                mLastWriteTimeTokenSource.Dispose();
                mLastWriteTimeTokenSource = null;
            }
        }

        /// <summary>
        /// Each call cancels the previous delay and starts a new one-second delay. For example,
        /// calls at 0 s, 0.3 s and 0.6 s cancel the first two tokens, and only the last delay
        /// completes, near 1.6 s.
        /// </summary>
        protected void HandleFileDescriptiChanged()
        {
            CancelLastWriteTimeActions();

            mLastWriteTimeTokenSource = new CancellationTokenSource();
            var token = mLastWriteTimeTokenSource.Token;
            Task.Delay(TimeSpan.FromSeconds(1), token)
                .CaptureContext()
                .WhenDone(() =>
                {
                    LoadThumbnail();
                    RefreshVersionControStatus();
                });
        }

        /// <summary>
        /// Lets a subclass refresh the status for a specific item, which it typically does from its
        /// parameterless override.
        /// </summary>
        protected void RefreshVersionControStatus(IBaseItem item)
        {
            mVersionControlStatusManager.RefreshVersionControStatus(item);
        }

        protected abstract void RefreshVersionControStatus();
        protected abstract void SendTooltipClosedMessage();

        public abstract IReadOnlyList<ItemSupplyResult> GetSupplyResults();
        public abstract bool ContainsItem(IBaseItem item);
        public abstract bool ContainsItemWithPath(FilePath filePath);
        public abstract bool ContainsSupplyResult(ItemSupplyResult itemResult);

        public abstract void Initialize();
        public abstract void LoadThumbnail();
        public abstract void LoadThumbnailFromCache();
        public abstract void CancelUnfinishedThumbnailLoading();

        /// <summary>
        /// Disposes the base first, then the status manager created in the constructor.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            mVersionControlStatusManager.Dispose();
        }

        protected virtual void OnIsMouseOverChanged()
        {
        }

        public abstract String Title { get; }
    }
}
