/*
 * Presents a stack of gallery items as one gallery entry whose title, size, dates, preview, file
 * format and renderer all come from the first item in the stack. The constructor records that
 * first item, works out whether the stack mixes item types, builds a previews loader bound to the
 * first item, and subscribes to the stack's change event and to the first item's property events.
 * Stack changes update the mixed-type state at once, then queue OnItemsChanged through the static
 * Dispatcher, which swaps in a new first item, moves the hooks and rebuilds the loader. Item
 * property changes go through static name-to-action maps and are queued the same way.
 */
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;
using Connecter.ViewModels.Gallery;
using Connecter.ViewModels.Items;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Connecter.ViewModels
{
    // ****************************************************************************
    internal class GalleryItemsStackViewModel : GalleryItemViewModelBase, IGalleryItemViewModel, IPreviewContainingViewModel
    {
        /// <summary>
        /// The wrapped stack. Every item-derived property reads from it, so the order of its Items
        /// decides which item counts as first.
        /// </summary>
        internal ItemsStack Stack { get; private set; }
        /// <summary>
        /// Owned by this view model and bound to one item when it is built. It is disposed and
        /// replaced whenever the first item changes or the stack empties, because its bound item is
        /// never updated afterwards.
        /// </summary>
        private ItemPreviewsLoader mPreviewsLoader;
        /// <summary>
        /// The single type that every item shares while the stack is not mixed. It is Unknown when
        /// the stack is mixed, empty or not yet checked, and Unknown makes the next
        /// CheckFoxMixedTypes take the first supplied item's type as the reference.
        /// </summary>
        private ItemTypeID mOneContainedItemType;
        private bool mContainsMixedItemTypes;

        // ****************************************************************************
        public GalleryItemsStackViewModel(GalleryViewModel containgVM, ItemsStack stack) :
            base(containgVM, stack)
        {
            Stack = stack;
            // First() throws on an empty stack, so construction needs at least one item.
            // mFirstItem must be set before CreatePreviewsLoader and HookToItemEvents below,
            // because both bind to it.
            mFirstItem = Stack.Items.First().Result;
            mItemTypeId = (UInt16)mContainingVM.TypeSystem.GetItemTypeID(mFirstItem);
            // Starting from Unknown makes CheckFoxMixedTypes take the first item's type as the
            // reference type.
            mOneContainedItemType = ItemTypeID.Unknown;
            CheckFoxMixedTypes(stack.Items);
            CreatePreviewsLoader();

            // Detached again in OnDispose; without that, the stack would keep calling into a
            // disposed view model.
            Stack.ItemsChanged += OnStackItemsChangedEventHandler;

            HookToItemEvents();
        }

        // ****************************************************************************
        public override GalleryItemViewType ViewType
        {
            get { return GalleryItemViewType.Stack; }
        }

        // ****************************************************************************
        public override String Title
        {
            get { return Stack.Title; }
        }

        // ****************************************************************************
        public override Int32 ItemsCount
        {
            get { return Stack.Items.Count; }
        }

        // ****************************************************************************
        internal override String Extension
        {
            get
            {
                // The stack can become empty after removals even though construction needs an
                // item, so each first-item property guards the empty case and returns an empty
                // value.
                if (Stack.Items.Count == 0)
                {
                    return String.Empty;
                }

                return Stack.Items.First().Result.Extension.Value;
            }
        }


        // ****************************************************************************
        internal override FilePath FilePath
        {
            get
            {
                if (Stack.Items.Count == 0)
                {
                    return FilePath.Empty;
                }

                return Stack.Items.First().Result.FilePath;
            }
        }

        // ****************************************************************************
        public override Boolean ShowSubstanceLogo
        {
            get { return false; }
        }

        // ****************************************************************************
        public override Single SearchRelevance
        {
            get { return 0f; }
        }

        // ****************************************************************************
        public override Int64 ItemSize
        {
            get
            {
                if (Stack.Items.Count == 0)
                {
                    return 0;
                }

                return Stack.Items.First().Result.FileDescription.Size;
            }
        }

        // ****************************************************************************
        public override DateTime CreationTime
        {
            get
            {
                if (Stack.Items.Count == 0)
                {
                    // An empty stack reports DateTime.MaxValue for each date, which orders after
                    // every real date in an ascending sort.
                    return DateTime.MaxValue;
                }

                return Stack.Items[0].Result.FileDescription.CreationTime;
            }
        }

        // ****************************************************************************
        public override DateTime LastWriteTime
        {
            get
            {
                if (Stack.Items.Count == 0)
                {
                    return DateTime.MaxValue;
                }

                return Stack.Items[0].Result.FileDescription.LastWriteTime;
            }
        }

        // ****************************************************************************
        public override DateTime LastAccessedTime
        {
            get
            {
                if (Stack.Items.Count == 0)
                {
                    return DateTime.MaxValue;
                }

                return Stack.Items[0].Result.FileDescription.LastAccessedTime;
            }
        }

        // ****************************************************************************
        public override IImagePreview MainImagePreview
        {
            get
            {
                if (Stack.Items.Count == 0)
                {
                    return null;
                }

                return Stack.Items.First().Result.MainImagePreview;
            }
        }

        // ****************************************************************************
        public ExternalReferenceType ExternalReferenceType
        {
            get
            {
                // Returns Other rather than throwing when the stack is empty.
                if (!Stack.Items.Any())
                {
                    return ExternalReferenceType.Other;
                }

                return Stack.Items.First().ExternalReferenceType;
            }
        }

        // ****************************************************************************
        internal override Boolean ContainsMixedItemTypes
        {
            get { return mContainsMixedItemTypes; }
        }

        // ****************************************************************************
        public override Boolean CanDragDrop
        {
            get { return true; }
        }

        // ####################################################################################
        public ItemsStackType StackType
        {
            get { return Stack.StackType; }
        }

        // ****************************************************************************
        internal static IDispatcherService Dispatcher { get; set; }

        // ****************************************************************************
        public override void Initialize()
        {
            // Renderer and format are filled only for ItemName stacks (see
            // ShouldShowFileFormatData). Version status always comes from the first item.
            IsInitialized = true;

            SetFileRenderer();
            SetFileFormat();

            RefreshVersionControStatus();
        }

        // ****************************************************************************
        public override IReadOnlyList<ItemSupplyResult> GetSupplyResults()
        {
            return Stack.Items;
        }

        // ####################################################################################
        public void RemoveItemFromStack(IBaseItem item)
        {
            // Matches by reference on each supply result's Result and removes only the first
            // match. An item that is not found is ignored.
            ItemSupplyResult result = Stack.Items.FirstOrDefault(r => r.Result == item);
            if (result != null)
            {
                RemoveItemResultFromStack(result);
            }
        }

        // ####################################################################################
        public void RemoveItemResultFromStack(ItemSupplyResult itemResult)
        {
            Stack.RemoveItem(itemResult);
        }

        // ####################################################################################
        public void ClearStackedItems()
        {
            Stack.ClearItems();
        }

        // ####################################################################################
        public override Boolean ContainsItem(IBaseItem item)
        {
            // Compares by reference, the same way RemoveItemFromStack does.
            return Stack.Items.Any(r => r.Result == item);
        }

        // ####################################################################################
        public override Boolean ContainsItemWithPath(FilePath filePath)
        {
            return Stack.Items.Any(r => r.Result.FilePath == filePath);
        }

        // ####################################################################################
        public override Boolean ContainsSupplyResult(ItemSupplyResult itemResult)
        {
            return Stack.Items.Any(r => r == itemResult);
        }

        // ####################################################################################
        public override void LoadThumbnail()
        {
            // Always goes to the current loader, so after OnItemsChanged rebuilds it, calls reach
            // the loader bound to the new first item.
            mPreviewsLoader.LoadThumbnail(ItemPreviewsLoaderOptions.LoadMetaOnlyIfPreviewIsNotLoaded);
        }

        // ****************************************************************************
        public override void LoadThumbnailFromCache()
        {
            mPreviewsLoader.LoadThumbnailFromCache();
        }

        // ****************************************************************************
        public override void CancelUnfinishedThumbnailLoading()
        {
            mPreviewsLoader.CancelUnfinishedThumbnailLoading();
        }

        // ##################################################
        public override Boolean OnKeyDown(KeyEventArgs e)
        {
            // Return opens the stack view and reports the key as handled. Every other key is
            // passed to the containing gallery.
            if (e.Key == Key.Return)
            {
                mContainingVM.EnterStackView(this);

                return true;
            }
            return mContainingVM.HandleKeyDownOnItem(this, e);
        }

        // ##################################################
        public override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // A double-click opens the stack view only while the stack still has items. Single
            // clicks do nothing here.
            if ((e.ClickCount == 2) &&
                Stack.Items.Any())
            {
                mContainingVM.EnterStackView(this);
            }
        }

        #region // ++++++++++++++++++++ Event Handling ++++++++++++++++++++

        // ####################################################################################
        protected override void SendTooltipClosedMessage()
        {
            // do nothing
        }

        // ####################################################################################
        protected override void RefreshVersionControStatus()
        {
            // mFirstItem is cleared when the stack empties, so the null check keeps version
            // refreshes from reading a missing item.
            if (mFirstItem != null)
            {
                RefreshVersionControStatus(mFirstItem);
            }
        }

        // ####################################################################################
        private void SetFileFormat()
        {
            if (ShouldShowFileFormatData())
            {
                // Format text is taken from the first item only, since a name stack shows one
                // file's format.
                FileFormat = ItemInfoFormatter.GetFileFormat(mFirstItem);
            }
        }


        // ####################################################################################
        private void SetFileRenderer()
        {
            if (ShouldShowFileFormatData())
            {
                if (!mFirstItem.FileFormatData.IsNullOrEmpty())
                {
                    RendererInfo rendererInfo = null;
                    // The renderer is shown only when the first item has format data and that data
                    // holds a RendererInfo under the Renderer key. In any other case the existing
                    // FileRenderer values are left as they are.
                    if (mFirstItem.FileFormatData.TryGetPropertyValue<RendererInfo>(ModelFileFormatDataProperties.Renderer, out rendererInfo))
                    {
                        this.FileRenderer = rendererInfo.Initials;
                        this.FileRendererToolTip = rendererInfo.Name;
                    }
                }
            }
        }

        // ####################################################################################
        private void OnCreationTimeChanged()
        {
            // Creation and last-write changes both end in the same refresh.
            HandleFileDescriptiChanged();
        }


        // ####################################################################################
        private void OnLastWriteTimeChanged()
        {
            HandleFileDescriptiChanged();
        }

        // ####################################################################################
        private void OnVersionsChanged()
        {
            RefreshVersionControStatus();
        }

        // ####################################################################################
        private void OnVersionStatusesChanged()
        {
            RefreshVersionControStatus();
        }

        // ####################################################################################
        private void OnItemsChanged()
        {
            // Read from the loader before it is replaced. A Missing result here means the old
            // first item had no preview, which later decides whether the new loader loads
            // anything.
            ImageStatus loadingStateBeforeChange = mPreviewsLoader.PreviewThumbnailStatus;

            ItemSupplyResult firstResult = Stack.Items.FirstOrDefault();
            Boolean itemTypeChanged = false;
            if (firstResult == null)
            {
                // An empty stack counts as a type change, so the loader is rebuilt and the
                // thumbnail and mixed-type state are cleared. The removed first item is let go,
                // its handlers detached, so the rebuilt loader has no item to load.
                itemTypeChanged = true;
                UnhookFromItemEvents();
                mFirstItem = null;
                PreviewThumbnail = null;
                PreviewThumbnailStatus = ImageStatus.NotLoaded;
                mContainsMixedItemTypes = false;
                mOneContainedItemType = ItemTypeID.Unknown;
            }
            else if (mFirstItem != firstResult.Result)
            {
                itemTypeChanged = true;

                // Unhooks before reassigning, so events from the old first item no longer reach
                // this view model. HookToItemEvents then subscribes to the new item and may start
                // a format-data update for it.
                UnhookFromItemEvents();

                mFirstItem = firstResult.Result;

                HookToItemEvents();

                SetFileFormat();
                SetFileRenderer();

                ItemTypeId = (UInt16)mContainingVM.TypeSystem.GetItemTypeID(mFirstItem);
                // Cleared so the old item's thumbnail is not shown while the new loader works.
                PreviewThumbnail = null;
                PreviewThumbnailStatus = ImageStatus.NotLoaded;

                RefreshVersionControStatus();
            }

            if (itemTypeChanged)
            {
                // Runs after mFirstItem is updated, so the new loader binds to the new first item,
                // or to null when the stack is empty.
                CreatePreviewsLoader();

                // A Missing status before the change means no preview was available, so no load is
                // attempted for the new loader; nor is one for an empty stack.
                if (loadingStateBeforeChange != ImageStatus.Missing && mFirstItem != null)
                {
                    LoadThumbnail();
                }
            }

            // Raised on every stack change, including removals that keep the same first item.
            OnPropertyChanged("ItemsCount");
        }

        // ####################################################################################
        private void CreatePreviewsLoader()
        {
            if (mPreviewsLoader != null)
            {
                // The old loader is disposed before it is replaced, so it cannot push a stale
                // thumbnail or status through its callbacks.
                mPreviewsLoader.Dispose();
            }

            // The callbacks write this view model's PreviewThumbnail and PreviewThumbnailStatus.
            // The loader captures mFirstItem as it is at this moment.
            mPreviewsLoader = new ItemPreviewsLoader(mContainingVM.ItemPreviewsCache, mContainingVM.ItemPreviewsManager, thumb => { PreviewThumbnail = thumb; }, status => { PreviewThumbnailStatus = status; }, mFirstItem);
        }

        // ####################################################################################
        private void CheckFoxMixedTypes(IEnumerable<ItemSupplyResult> supplyResults)
        {
            // Example: after construction the reference type is Unknown, so a stack of A, A, B
            // takes A from its first item.
            if (mOneContainedItemType == ItemTypeID.Unknown)
            {
                mOneContainedItemType = mContainingVM.TypeSystem.GetItemTypeID(supplyResults.First().Result);
            }

            // Checks every supplied result, the reference one included. Continuing the example, B
            // differs from A, so the stack becomes mixed.
            mContainsMixedItemTypes = supplyResults.Any(r => mContainingVM.TypeSystem.GetItemTypeID(r.Result) != mOneContainedItemType);
            if (mContainsMixedItemTypes)
            {
                // Resetting to Unknown makes the next check take a fresh reference type from
                // whatever items it is given.
                mOneContainedItemType = ItemTypeID.Unknown;
            }
        }

        // ####################################################################################
        private CancellationTokenSource mUpdateFileInfoTokenSource;
        /// <summary>
        /// The item whose data the stack displays and whose events are hooked. It is null only
        /// after the stack has become empty.
        /// </summary>
        private IBaseItem mFirstItem;

        // ####################################################################################
        private void CancelFileInfoUpdate()
        {
            // Cancels and releases any pending format-data update. It is called from OnDispose so
            // the update does not outlive the view model.
            if (mUpdateFileInfoTokenSource != null)
            {
                mUpdateFileInfoTokenSource.Cancel();
                mUpdateFileInfoTokenSource.Dispose();
                mUpdateFileInfoTokenSource = null;
            }
        }

        // ####################################################################################
        private void UpdateFileFormatData()
        {
            if (ShouldShowFileFormatData())
            {
                // A new source is created for each update, and its token is what
                // CancelFileInfoUpdate cancels.
                mUpdateFileInfoTokenSource = new CancellationTokenSource();
                mContainingVM.ItemsManager.UpdateFileFormatDataAsync(mFirstItem, mUpdateFileInfoTokenSource.Token);
            }
        }

        // ####################################################################################
        private Boolean ShouldShowFileFormatData()
        {
            // Only stacks grouped by item name show format and renderer data. Other stack types
            // skip the format-data steps entirely.
            return StackType == ItemsStackType.ItemName;
        }

        // ####################################################################################
        private void HookToItemEvents()
        {
            if (mFirstItem != null)
            {
                // Subscribes to the item itself and to its file description. Format data is
                // watched only when the item has some, and UnhookFromItemEvents uses the same
                // condition to detach.
                mFirstItem.PropertyChanged += OnItemPropertyChangedEventHandler;
                mFirstItem.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;
                if (!mFirstItem.FileFormatData.IsNullOrEmpty())
                {
                    mFirstItem.FileFormatData.PropertyChanged += OnFileFormatDataPropertyChangedEventHandler;

                    // Every hook also requests a fresh format-data update, so the constructor and
                    // each first-item change both trigger one.
                    UpdateFileFormatData();
                }
            }
        }

        // ####################################################################################
        private void UnhookFromItemEvents()
        {
            if (mFirstItem != null)
            {
                // Mirrors HookToItemEvents step by step, so the same handlers are removed from the
                // same objects.
                mFirstItem.PropertyChanged -= OnItemPropertyChangedEventHandler;
                mFirstItem.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
                if (!mFirstItem.FileFormatData.IsNullOrEmpty())
                {
                    mFirstItem.FileFormatData.PropertyChanged -= OnFileFormatDataPropertyChangedEventHandler;
                }
            }
        }


        // ####################################################################################
        private static readonly ImmutableDictionary<String, Action<GalleryItemsStackViewModel>> msItemPropertyChangeHanlerMap;
        /// <summary>
        /// Keyed by file-description property name. The handlers below look names up here, and any
        /// name not in a map is ignored.
        /// </summary>
        private static readonly ImmutableDictionary<String, Action<GalleryItemsStackViewModel>> msFileDescrPropertyChangeHanlerMap;
        private static readonly ImmutableDictionary<String, Action<GalleryItemsStackViewModel>> msFileFormatDataPropertyChangeHanlerMap;
        /// <summary>
        /// SystemIdle is the lowest dispatcher priority, so queued refreshes run only after other
        /// pending dispatcher work.
        /// </summary>
        private static readonly DispatcherPriority mPriority = DispatcherPriority.SystemIdle;

        // ####################################################################################
        static GalleryItemsStackViewModel()
        {
            // Built once per type by the static constructor and shared read-only by all instances.
            var itemPropertyChangeHanlerMapBuilder = ImmutableDictionary.CreateBuilder<String, Action<GalleryItemsStackViewModel>>();

            itemPropertyChangeHanlerMapBuilder.Add("MainImagePreview", OnMainPreviewChanged);
            itemPropertyChangeHanlerMapBuilder.Add("Versions", OnVersionsChanged);
            itemPropertyChangeHanlerMapBuilder.Add("VersionStatuses", OnVersionStatusesChanged);

            msItemPropertyChangeHanlerMap = itemPropertyChangeHanlerMapBuilder.ToImmutable();

            var fileDescrPropChangeHanlerMapBuilder = ImmutableDictionary.CreateBuilder<String, Action<GalleryItemsStackViewModel>>();
            // Both file-description entries end in HandleFileDescriptiChanged through their
            // instance methods, so either key produces the same refresh.
            fileDescrPropChangeHanlerMapBuilder.Add(FileDescriptionProperties.LastWriteTime, OnFileDescrCreationTimeChanged);
            fileDescrPropChangeHanlerMapBuilder.Add(FileDescriptionProperties.CreationTime, OnFileDescrLastWriteTimeChanged);

            msFileDescrPropertyChangeHanlerMap = fileDescrPropChangeHanlerMapBuilder.ToImmutable();

            var fileFormatDataPropertyChangeHanlerMapBuilder = ImmutableDictionary.CreateBuilder<String, Action<GalleryItemsStackViewModel>>();
            // A change of the max version re-reads the file format text from the first item.
            fileFormatDataPropertyChangeHanlerMapBuilder.Add(MaxFileFormatDataProperties.MaxVersion, OnMaxFileFormatDataMaxVersionChanged);

            msFileFormatDataPropertyChangeHanlerMap = fileFormatDataPropertyChangeHanlerMapBuilder.ToImmutable();
        }

        // ####################################################################################
        private static void OnMainPreviewChanged(GalleryItemsStackViewModel vm)
        {
            // Nothing is queued when the loader is initializing the native preview and the main
            // preview already equals the native preview.
            if (vm.mPreviewsLoader.IsInitializingNativePreview &&
                vm.mFirstItem.MainImagePreview == vm.mFirstItem.NativePreview)
            {
                return;
            }

            // The item's preview is read again when the queued action runs, not when the event
            // fired.
            Dispatcher.BeginInvoke(() =>
            {
                if (vm.mFirstItem.MainImagePreview == null)
                {
                    // Missing marks that no preview exists. OnItemsChanged later checks that
                    // status and skips reloading for the next first item.
                    vm.PreviewThumbnailStatus = ImageStatus.Missing;
                    vm.PreviewThumbnail = null;
                }
                else
                {
                    // A main preview exists, so the thumbnail is rebuilt from it through the
                    // current loader.
                    vm.mPreviewsLoader.LoadPreviewThumbnailCore(null);
                }
            }, mPriority);
        }

        // ####################################################################################
        private static void OnVersionsChanged(GalleryItemsStackViewModel vm)
        {
            // Each version-related event goes through the dispatcher to the matching instance
            // method, which refreshes version status from the first item.
            Dispatcher.BeginInvoke(() =>
            {
                vm.OnVersionsChanged();
            }, mPriority);
        }

        // ####################################################################################
        private static void OnVersionStatusesChanged(GalleryItemsStackViewModel vm)
        {
            Dispatcher.BeginInvoke(() =>
            {
                vm.OnVersionStatusesChanged();
            }, mPriority);
        }

        // ####################################################################################
        private static void OnFileDescrLastWriteTimeChanged(GalleryItemsStackViewModel vm)
        {
            Dispatcher.BeginInvoke(() =>
            {
                vm.OnLastWriteTimeChanged();
            }, mPriority);
        }

        // ####################################################################################
        private static void OnFileDescrCreationTimeChanged(GalleryItemsStackViewModel vm)
        {
            Dispatcher.BeginInvoke(() =>
            {
                vm.OnCreationTimeChanged();
            }, mPriority);
        }

        // ####################################################################################
        private static void OnMaxFileFormatDataMaxVersionChanged(GalleryItemsStackViewModel vm)
        {
            Dispatcher.BeginInvoke(() =>
            {
                vm.SetFileFormat();
            }, mPriority);
        }

        #endregion


        #region // ********************** IDisposable implementation ************************

        // ####################################################################################
        protected override void OnDispose()
        {
            // The base cleanup runs first. The loader is then disposed so no more thumbnail
            // callbacks reach this view model.
            base.OnDispose();

            mPreviewsLoader.Dispose();

            // The stack is detached before the item hooks, so a late stack change cannot hook a
            // new first item during disposal.
            Stack.ItemsChanged -= OnStackItemsChangedEventHandler;

            UnhookFromItemEvents();

            CancelFileInfoUpdate();

            // The thumbnail is cleared last, after the loader that could set it has been disposed.
            PreviewThumbnail = null;
            PreviewThumbnailStatus = ImageStatus.NotLoaded;
        }

        #endregion


        // ####################################################################################
        private void OnStackItemsChangedEventHandler(Object sender, ItemsStackChangedEventArgs e)
        {
            // The mixed-type state is updated synchronously, so it is already correct when the
            // queued OnItemsChanged runs.
            if (e.Action == ItemsStackChangeAction.ItemsAdded)
            {
                // An added item cannot unmix a mixed stack, so only unmixed stacks are checked.
                // Example: reference type A with B added makes the stack mixed.
                if (!mContainsMixedItemTypes)
                {
                    // Adding one or more items to the stack, check for whether new items contain type mixes
                    CheckFoxMixedTypes(e.Items);
                }
            }
            else
            {
                // Removals and other changes recompute over the whole stack. Example: removing B
                // from A, A, B takes A as the reference, finds nothing different and clears the
                // mixed flag.
                if (Stack.Items.Count == 0)
                {
                    // An empty stack has no reference type, so the next added items set one.
                    mContainsMixedItemTypes = false;
                    mOneContainedItemType = ItemTypeID.Unknown;
                }
                else
                {
                    CheckFoxMixedTypes(Stack.Items);
                }
            }

            // Each stack change queues its own OnItemsChanged call. That call reads the stack as
            // it is when it runs, not as it was when the event fired.
            Dispatcher.BeginInvoke(() =>
            {
                OnItemsChanged();
            }, mPriority);
        }

        // ####################################################################################
        private void OnItemPropertyChangedEventHandler(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Action<GalleryItemsStackViewModel> handler = null;
            // Only property names listed in the item map cause any work. Every other name is
            // ignored.
            if (msItemPropertyChangeHanlerMap.TryGetValue(e.PropertyName, out handler))
            {
                handler(this);
            }
        }

        // ####################################################################################
        private void OnFileDescriptionPropertyChangedEventHandler(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Action<GalleryItemsStackViewModel> handler = null;
            if (msFileDescrPropertyChangeHanlerMap.TryGetValue(e.PropertyName, out handler))
            {
                handler(this);
            }
        }

        // ####################################################################################
        private void OnFileFormatDataPropertyChangedEventHandler(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Action<GalleryItemsStackViewModel> handler = null;
            if (msFileFormatDataPropertyChangeHanlerMap.TryGetValue(e.PropertyName, out handler))
            {
                handler(this);
            }
        }


        // ####################################################################################
        public override String ToString()
        {
            // Diagnostic text showing the stack's title and current item count.
            return $"GalleryItemsStackViewModel Title: {Stack.Title}, ItemsCount: {Stack.Items.Count} ";
        }
    }
}
