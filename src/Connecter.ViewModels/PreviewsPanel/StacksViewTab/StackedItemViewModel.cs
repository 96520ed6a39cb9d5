/*
 * Represents one item in the stacks view tab. All services come from the parent
 * StacksViewTabViewModel: preview cache and manager, items manager, dispatcher, drag-and-drop and
 * context menu. The constructor subscribes to the item's change events and seeds the bound values.
 * Thumbnail, renderer, format and version-control loading waits for the first OnViewLoaded. Item
 * change events are queued to the dispatcher's application-idle callback before bound properties
 * are updated. OnDispose cancels pending async work and removes every subscription the constructor
 * added.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Input;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.Services;
using Connecter.ViewModels.Gallery;
using Connecter.ViewModels.Items;
using sybelio;

namespace Connecter.ViewModels.PreviewsPanel.StacksViewTab
{
    /// <summary>
    /// Viewmodel class for each item of the stack
    /// </summary>
    internal class StackedItemViewModel : AssetViewModelBase, IItemsContextMenuSupportingViewModel
    {
        #region Fields

        /// <summary>
        /// Supplies the services and the current selection. Drag-and-drop and the context menu act
        /// on the parent's selected items, not only on this one.
        /// </summary>
        private readonly StacksViewTabViewModel mParent;

        private readonly ItemPreviewsLoader mPreviewsLoader;
        private readonly ItemViewModelVersionControlStatusManager mVersionControlStatusManager;

        /// <summary>
        /// One source per item. It is cancelled in OnDispose, which stops a pending
        /// UpdateFileFormatDataAsync started in OnViewLoaded.
        /// </summary>
        private readonly CancellationTokenSource mCancellationTokenSource; 
        private readonly CancellationToken mCancellationToken; 

        /// <summary>
        /// Makes the loading in OnViewLoaded run only once, even if the view is loaded again.
        /// </summary>
        private bool mIsInitialized;

        #endregion

        #region Ctor
        
        /// <summary>
        /// Instantiates a new instance of the
        /// <see cref="StackedItemViewModel" /> class.
        /// </summary>        
        public StackedItemViewModel(StacksViewTabViewModel parent, IBaseItem item)
            : base(parent.ItemTypeSystem, item, item.FileName)
        {
            mParent = parent;
            
            mCancellationTokenSource = new CancellationTokenSource();
            mCancellationToken = mCancellationTokenSource.Token;

            mVersionControlStatusManager = new ItemViewModelVersionControlStatusManager(this, mParent.WorkflowsContainer, mParent.VersionControlSystem);
            // The loader pushes each bitmap into PreviewThumbnail and sets IsLoading true only
            // while the image status is Loading.
            mPreviewsLoader = new ItemPreviewsLoader(mParent.ItemPreviewsCache, mParent.ItemPreviewsManager, bmp => PreviewThumbnail = bmp, imageStatus => IsLoading = imageStatus == ImageStatus.Loading, item);
            // The same IsNotNullOrEmpty check guards the matching unsubscribe in OnDispose.
            if (item.FileFormatData.IsNotNullOrEmpty())
            {
                item.FileFormatData.PropertyChanged += OnFileFormatDataPropertyChangedEventHandler;
            }
            item.PropertyChanged += OnItemPropertyChangedEventHandler;
            item.FileDescription.PropertyChanged += OnFileDescriptionPropertyChangedEventHandler;
            
            // Seeds the backing fields directly instead of going through the property setters.
            mHasTags = item.HasTags;
            mIsMissing = item.IsFileMissingInFS;
            mImagePreviewsCount = ItemInfoFormatter.FormatPreviewsCountLabel(item);
            mTooltip = GetTooltip(item);
        }
        
        #endregion

        #region Protected Methods
        
        protected override void OnViewLoaded()
        {
            base.OnViewLoaded();
            
            if (mIsInitialized)
            {
                return;
            }
            mIsInitialized = true;
            
            // The first load asks for preview and metadata. Later refreshes through
            // RefreshThumbnail use the lighter LoadMetaOnlyIfPreviewIsNotLoaded option.
            mPreviewsLoader.LoadThumbnail(ItemPreviewsLoaderOptions.LoadPreviewAndMetadata);
            RefreshRenderer();
            RefreshFileFormat();
            RefreshVersionControStatus();

            // Not awaited. The file format data updates when the call finishes, and disposing the
            // item cancels it through mCancellationToken.
            mParent.ItemsManager.UpdateFileFormatDataAsync(Asset, mCancellationToken);
        }

        #endregion
        
        public override DataObject GetDataObject()
        {
            // The drag payload is built from all items selected in the parent, not just this item.
            return mParent.DragDropDataObjectManager.CreateDataObject(mParent.GetSelectedItems());
        }

        public override async Task<GetImageDataProviderResult> GetImageDataAsync(CancellationToken cancellation)
        {
            // Oversized previews fall back to a thumbnail instead of being rejected. Because of ConfigureAwait(false), the continuation need not resume on the
            // calling context.
            var img = await mParent.ItemPreviewsManager.GetMainPreviewFullSizeAsync(this.Asset, UnsupportedFullSizeResolutionStrategy.ProvideThumbnailInstead, cancellation).ConfigureAwait(false);
            return GetImageDataProviderResult.WithBitmap(img);
        }

        public override bool MouseButtonDown(MouseButtonInputEvent mouseInputEvent)
        {
            // Only a left double click is handled, and the return value says whether a command
            // ran. Every other mouse-down returns false.
            if (mouseInputEvent.IsLeftButtonDoubleClick)
            {
                return mParent.ItemsContextMenuCommandsManager.ExecuteCommandFromMouseDoubleClick(CreateItemsContextMenuCommandContext(ItemsContextMenuCommandExecutionContext.MouseDoubleClick));
            }

            return false;
        }

        public ItemsContextMenuCommandContext CreateItemsContextMenuCommandContext(ItemsContextMenuCommandExecutionContext executionContext)
        {
            // The context holds this asset plus the parent's current selection, and the parent is
            // registered as the client.
            var commandContext = ItemsContextMenuCommandContext.ForMultipleItems(this.Asset, mParent.GetSelectedItems(), executionContext);
            commandContext.SetClient(this.mParent);
            return commandContext;
        }

        private string GetTooltip(IBaseItem item)
        {

            return item.FilenameWithoutExtension();
        }

        private void RefreshThumbnail()
        {
            mPreviewsLoader.LoadThumbnail(ItemPreviewsLoaderOptions.LoadMetaOnlyIfPreviewIsNotLoaded);
        }

        private void RefreshRenderer()
        {
            // Renderer is left as it was when there is no file format data or no renderer can be
            // read from it.
            if (Asset.FileFormatData.IsNotNullOrEmpty())
            {
                RendererInfo renderer = null;
                if (Asset.FileFormatData.TryGetRenderer(out renderer))
                {
                    Renderer = renderer.Initials;
                }
            }
        }

        private void RefreshFileFormat()
        {
            Format = ItemInfoFormatter.GetFileFormat(Asset);
        }

        private void RefreshVersionControStatus()
        {
            mVersionControlStatusManager.RefreshVersionControStatus(Asset);
        }

        private void OnMainPreviewChanged()
        {
            // A change to the native preview that the loader is still setting up is ignored, so no
            // second load starts.
            if (mPreviewsLoader.IsInitializingNativePreview && (Asset.MainImagePreview == Asset.NativePreview))
            {
                return;
            }

            mParent.Dispatcher.OnApplicationIdle(() =>
            {
                // A null main preview unloads the thumbnail with status NotAvailable. Any other
                // value reloads it from the new preview.
                if (Asset.MainImagePreview == null)
                {
                    mPreviewsLoader.UnloadThubmnail(ImageStatus.NotAvailable);
                }
                else
                {
                    mPreviewsLoader.LoadPreviewThumbnailCore(null);
                }
            });
        }

        private void OnItemPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as strings. Each handled change updates its bound
            // property on the idle callback. MainImagePreview is the exception: it first goes
            // through the synchronous check in OnMainPreviewChanged.
            if (e.PropertyName == "ImagePreviewsCount")
            {
                mParent.Dispatcher.OnApplicationIdle(() => ImagePreviewsCount = ItemInfoFormatter.FormatPreviewsCountLabel(Asset));
            }
            else if (e.PropertyName == "HasTags")
            {
                mParent.Dispatcher.OnApplicationIdle(() => HasTags = Asset.HasTags);
            }
            else if (e.PropertyName == "IsFileMissingInFS")
            {
                mParent.Dispatcher.OnApplicationIdle(() => IsMissing = Asset.IsFileMissingInFS);
            }
            else if (e.PropertyName == "Versions" || e.PropertyName == "VersionStatuses")
            {
                mParent.Dispatcher.OnApplicationIdle(() =>
                {
                    RefreshVersionControStatus();
                });
            }
            else if (e.PropertyName == "Name")
            {
                mParent.Dispatcher.OnApplicationIdle(() =>
                {
                    this.ChangeFileName(Asset.FileName);
                    this.Tooltip = GetTooltip(Asset);
                });
            }
            else if (e.PropertyName == "MainImagePreview")
            {
                OnMainPreviewChanged();
            }
        }

        private void OnFileDescriptionPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            mParent.Dispatcher.OnApplicationIdle(() =>
            {
                // The property filter runs inside the idle callback, so every change queues a
                // callback. Only creation-time and last-write-time changes refresh the thumbnail
                // and the version-control status.
                if (e.PropertyName == FileDescriptionProperties.CreationTime || e.PropertyName == FileDescriptionProperties.LastWriteTime)
                {
                    RefreshThumbnail();
                    RefreshVersionControStatus();
                }
            });
        }

        private void OnFileFormatDataPropertyChangedEventHandler(object sender, PropertyChangedEventArgs e)
        {
            mParent.Dispatcher.OnApplicationIdle(() =>
            {
                RefreshRenderer();
                RefreshFileFormat();
            });
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            
            // The token source is cancelled before it is disposed, so pending work still sees the
            // cancellation.
            mCancellationTokenSource.Cancel();
            mCancellationTokenSource.Dispose();

            mVersionControlStatusManager.Dispose();
            if (Asset.FileFormatData.IsNotNullOrEmpty())
            {
                Asset.FileFormatData.PropertyChanged -= OnFileFormatDataPropertyChangedEventHandler;
            }
            // Removes the subscriptions so the asset no longer holds references to this view
            // model's handlers.
            Asset.PropertyChanged -= OnItemPropertyChangedEventHandler;
            Asset.FileDescription.PropertyChanged -= OnFileDescriptionPropertyChangedEventHandler;
            mPreviewsLoader.Dispose();
        }
    }
}
