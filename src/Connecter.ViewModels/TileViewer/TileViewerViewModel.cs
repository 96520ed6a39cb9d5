/*
 * Loads one image from an item, a file path, an in-memory bitmap or an archive entry, and
 * publishes it as PreviewFullSize after tiling it into RowsCount by ColumnsCount with TileAsync.
 * Initialize picks a LoadImage overload by source type, each overload stores the original bitmap
 * and calls ShowTilesAsync, and any later change to either count runs ShowTilesAsync again. Tile
 * indicator, line color and the row/column lock are read from JSON settings at construction,
 * written back to that settings object as they change, and saved in OnDispose. Message bus
 * handlers registered in the constructor raise a close request when the item is deleted, refresh
 * item info when it moves, and show a tooltip; OnDispose unregisters them.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using sybelio.Diagnostics;
using Connecter.Model;
using Connecter.Composition;
using Connecter.IO;
using Connecter.Services;
using Connecter.Model.BusinessObjects;
using Connecter.Model.Items;
using Connecter.ViewModels.Items;

namespace Connecter.ViewModels.TileViewer
{
	/// <summary>
	/// NonShared makes the container build a fresh view model for every import, so each viewer has
	/// its own image, counts and request version.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[ExportViewModel("TileViewerViewModel")]
	internal class TileViewerViewModel : CloseRequestViewModelBase, ITileViewerViewModel
	{
		readonly ISettingsManager mSettingsManager;
		readonly IDispatcherService mDispatcherService;
		readonly IPreviewsGenerator mPreviewsGenerator;
		readonly IItemsContextMenuCommandsManager mItemsContextMenuCommandsManager;

		/// <summary>
		/// Shared by both count handlers around the lock mirroring; once both counts match, the
		/// setters' equality check also ends the echo, since the mirrored write back finds the
		/// value unchanged.
		/// </summary>
		readonly EventCascadeGuard mRowsColumnsCountGuard	= new EventCascadeGuard();

		TileViewerSettings			mSettings;

		IBaseItem					mItem;
		BitmapSource				mOriginalBitmap;
		/// <summary>
		/// Incremented by every ShowTilesAsync call; only the request that still holds the latest
		/// number may set PreviewFullSize or clear the indicator. Example: a 2x2 request gets 1, a
		/// 3x3 request gets 2; if the 2x2 tiling finishes last, 1 != 2 and its result is dropped.
		/// </summary>
		int							mTilesRequestVersion;

		bool						mIsLoading;

		bool						mShowImageLoadingIndicator;
		/// <summary>
		/// True while LoadImage fetches the first full-size preview; later re-tiles use
		/// ShowImageLoadingIndicator instead.
		/// </summary>
		public bool IsLoading
		{
			get {
				return this.mIsLoading;
			}
			set {
				if (this.mIsLoading == value) {
					return;
				}
				this.mIsLoading = value;
				base.OnPropertyChanged("IsLoading");
			}
		}
		public bool ShowImageLoadingIndicator
		{
			get {
				return this.mShowImageLoadingIndicator;
			}
			set {
				if (this.mShowImageLoadingIndicator == value) {
					return;
				}
				this.mShowImageLoadingIndicator = value;
				base.OnPropertyChanged("ShowImageLoadingIndicator");
			}
		}
		int							mZoom;
		public int Zoom
		{
			get {
				return this.mZoom;
			}
			set {
				if (this.mZoom == value) {
					return;
				}
				this.mZoom = value;
				base.OnPropertyChanged("Zoom");
			}
		}
		public ItemInfoViewModel ItemInfoViewModel {
			get;
			private set;
		}

		BitmapSource				mPreviewFullSize;
		public BitmapSource PreviewFullSize
		{
			get {
				return this.mPreviewFullSize;
			}
			// No equality check here, so every assignment raises the change notification.
			protected set {
				this.mPreviewFullSize = value;
				base.OnPropertyChanged("PreviewFullSize");
			}
		}
		
		int							mRowsCount;
		public int RowsCount
		{
			get {
				return this.mRowsCount;
			}
			set {
				// The raw value is compared before clamping, so setting 21 while already at 20
				// stores 20 again, raises notifications and starts another tiling.
				if (this.mRowsCount == value) {
					return;
				}

				// sanitize
				this.mRowsCount	= ConstrainRowsCountValueIfNecessary(value);

				this.OnPropertyChanged("RowsCount");

				this.OnRowsCountChanged();
			}
		}
		/// <summary>
		/// When locked, copies rows into columns; Tiles is notified because its length is the
		/// product of both counts. ShowTilesAsync is not awaited, and its default shows the image
		/// loading indicator.
		/// </summary>
		void OnRowsCountChanged()
		{
			if (this.LockRowsAndColumnsCount)
			{
				mRowsColumnsCountGuard.Guard(() => {
					mRowsColumnsCountGuard.ActivateFor(() => this.ColumnsCount = this.RowsCount);
				});
			}

			this.OnPropertyChanged("Tiles");
			this.ShowTilesAsync();
		}

		int							mColumnsCount;
		public int ColumnsCount
		{
			get {
				return this.mColumnsCount;
			}
			set {
				if (this.mColumnsCount == value) {
					return;
				}
				
				// sanitize
				this.mColumnsCount	= ConstrainColumnsCountValueIfNecessary(value);
				
				this.OnPropertyChanged("ColumnsCount");

				this.OnColumnsCountChanged();
			}
		}
		/// <summary>
		/// Mirror of OnRowsCountChanged with the roles swapped: when locked, columns are copied
		/// into rows.
		/// </summary>
		void OnColumnsCountChanged()
		{
			if (this.LockRowsAndColumnsCount)
			{
				mRowsColumnsCountGuard.Guard(() => {
					mRowsColumnsCountGuard.ActivateFor(() => this.RowsCount = this.ColumnsCount);
				});
			}

			this.OnPropertyChanged("Tiles");
			this.ShowTilesAsync();
		}

		/// <summary>
		/// One entry per tile (rows times columns), for the view's tile indicator, which frames
		/// each tile while ShowTileIndicator is set.
		/// </summary>
		public int[] Tiles
		{
			// A new array on every read, e.g. 3 rows and 4 columns give twelve zeros; only its
			// length carries meaning.
			get {
				return new int[this.RowsCount * this.ColumnsCount];
			}
		}

		bool						mShowTileIndicator;
		public bool ShowTileIndicator
		{
			get {
				return this.mShowTileIndicator;
			}
			set {
				if (this.mShowTileIndicator == value) {
					return;
				}
				this.mShowTileIndicator = value;
				OnPropertyChanged("ShowTileIndicator");

				// Writes through to the settings object that OnDispose persists.
				mSettings.ShowTileIndicator	= value;
			}
		}

		Color						mLineColor;
		public Color LineColor
		{
			get {
				return this.mLineColor;
			}
			set {
				this.mLineColor	= value;
				OnPropertyChanged("LineColor");

				// Unlike most setters this has no equality check, so it always notifies and
				// updates the settings.
				mSettings.LineColor	= value;
			}
		}

		int							mLineWidth;
		public int LineWidth
		{
			get {
				return this.mLineWidth;
			}
			set {
				// Kept only in memory; the constructor starts it at 2.
				this.mLineWidth	= value;
				OnPropertyChanged("LineWidth");
			}
		}

		bool						mLockRowsAndColumnsCount;
		public bool LockRowsAndColumnsCount
		{
			get {
				return this.mLockRowsAndColumnsCount;
			}
			set {
				if (this.mLockRowsAndColumnsCount == value) {
					return;
				}
				this.mLockRowsAndColumnsCount = value;
				this.OnPropertyChanged("LockRowsAndColumnsCount");

				this.OnLockRowsAndColumnsCountChanged();
			}
		}
		void OnLockRowsAndColumnsCountChanged()
		{
			// Turning the lock on makes columns match rows, e.g. 3 rows and 5 columns become 3 by
			// 3, which re-tiles through the ColumnsCount setter.
			this.mSettings.LockRowsAndColumnsCount	= this.mLockRowsAndColumnsCount;

			if (this.mLockRowsAndColumnsCount)
			{
				this.ColumnsCount	= this.RowsCount;
			}
		}

		bool						mIsInFullscreen;
		public bool IsInFullscreen
		{
			get {
				return this.mIsInFullscreen;
			}
			set {
				if (this.mIsInFullscreen == value) {
					return;
				}
				this.mIsInFullscreen	= value;
				this.OnPropertyChanged("IsInFullscreen");
			}
		}

		bool						mShowTooltip;
		public bool ShowTooltip
		{
			get {
				return this.mShowTooltip;
			}
			set {
				if (this.mShowTooltip == value) {
					return;
				}
				this.mShowTooltip	= value;
				this.OnPropertyChanged("ShowTooltip");
			}
		}

		public FriendlyStateViewModel FriendlyStateViewModel {
			get;
			private set;
		}

		public sybelio.Presentation.WPF.Commands.DelegateCommand CloseTooltipCommand {
			get;
			private set;
		}
		void CloseTooltipCommandAction()
		{
			// Hides the tooltip locally and broadcasts that it was closed.
			this.ShowTooltip	= false;

			MessageBus.SendMessage(new TileViewerTooltipClosedMessage());
		}

		[ImportingConstructor]
		public TileViewerViewModel(ISettingsManager settingsManager, IPreviewsGenerator previewGenerator, IDispatcherService dispatcherService, IItemsContextMenuCommandsManager itemsContextMenuCommandsManager)
		{
			mSettingsManager				= settingsManager;
			mPreviewsGenerator				= previewGenerator;
			mDispatcherService				= dispatcherService;
			mItemsContextMenuCommandsManager	= itemsContextMenuCommandsManager;

			// Reads the saved settings as JSON, with TileViewerSettings.CreateDefault() passed as
			// the fallback.
			this.mSettings					= mSettingsManager.TryGetSettingValueJSON<TileViewerSettings>(SettingsKeys.TileViewerSettings, TileViewerSettings.CreateDefault());

			// Fields are set directly so no notifications, mirroring or tiling run before an image
			// exists; the grid starts at 2 by 2 on every open.
			this.mRowsCount					= 2;
			this.mColumnsCount				= 2;
			this.mLineWidth					= 2;

			this.mLineColor					= this.mSettings.LineColor;
			this.mShowTileIndicator			= this.mSettings.ShowTileIndicator;
			// Assigned to the field, so OnLockRowsAndColumnsCountChanged does not run here.
			this.mLockRowsAndColumnsCount	= this.mSettings.LockRowsAndColumnsCount;

			this.CloseTooltipCommand		= new sybelio.Presentation.WPF.Commands.DelegateCommand(CloseTooltipCommandAction);

			this.ItemInfoViewModel			= new ItemInfoViewModel();

			this.FriendlyStateViewModel		= new FriendlyStateViewModel();

			// Every handler registered here is unregistered in OnDispose.
			MessageBus.RegistedMessageHandler<ShowTileViewerTooltipMessage>(OnShowTooltipMessageHandler);

			MessageBus.RegisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
			MessageBus.RegisterEventHandler<ItemDeletedFromFS>(OnItemDeletedFromFSEventHandler);
		}

		public void Initialize(FileContentSource contentSource)
		{
			// Only the Item source sets mItem; for the other sources
			// TryGetContextMenuCommandContext returns null and the delete and move handlers ignore
			// events. A type not listed loads nothing.
			switch (contentSource.Type)
			{
				case FileContentSourceType.Item:
					this.mItem	= contentSource.Item;
					LoadImage(this.mItem.FilePath);
					break;
				case FileContentSourceType.FilePath:
					LoadImage(contentSource.FilePath);
					break;
				case FileContentSourceType.Bitmap:
					LoadImage(contentSource.BitmapData);
					break;
				case FileContentSourceType.ArchiveEntry:
					LoadImage(contentSource.ArchiveEntryPath);
					break;
			}
		}

		public bool OnKeyDown(KeyEventArgs e)
		{
			// Returns true when the key was handled. G and F toggle regardless of modifiers;
			// Escape is handled only in fullscreen and otherwise returns false without trying
			// shortcuts.
			if (e.Key == Key.G)
			{
				this.ShowTileIndicator	= !this.ShowTileIndicator;
				return true;
			}

			if (e.Key == Key.F)
			{
				this.IsInFullscreen	= !this.IsInFullscreen;
				return true;
			}

			if (e.Key == Key.Escape)
			{
				if (this.IsInFullscreen)
				{
					this.IsInFullscreen	= false;
					return true;
				}
			}

			else if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				// With exactly Control held, Left/Right change rows and Up/Down change columns,
				// clamped to 1 through 20; other Control keys return false without a shortcut
				// lookup.
				if (e.Key == Key.Left)
				{
					this.RowsCount -= 1;
					return true;
				}
				if (e.Key == Key.Right)
				{
					this.RowsCount += 1;
					return true;
				}
				if (e.Key == Key.Up)
				{
					this.ColumnsCount += 1;
					return true;
				}
				if (e.Key == Key.Down)
				{
					this.ColumnsCount -= 1;
					return true;
				}
			}

			else
			{
				// Any remaining key is offered to the context menu shortcut manager with the
				// current item's context.
				var	context			= this.TryGetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext.KeyPress);
				var	keyCombination	= new KeyCombination(e.Key, e.KeyboardDevice.Modifiers);

				if (mItemsContextMenuCommandsManager.ExecuteCommandFromShortcut(keyCombination, context))
				{
					return true;
				}
			}

			return false;
		}

		public ItemsContextMenuCommandContext TryGetContextMenuCommandContext(ItemsContextMenuCommandExecutionContext executionContext)
		{
			if (this.mItem != null) {
				return ItemsContextMenuCommandContext.ForSingleItem(mItem, executionContext);
			}
			else {
				return null;
			}
		}
		
		/// <summary>
		/// The result is not awaited by Initialize. A failed status shows a friendly message and
		/// returns, and finally still clears IsLoading; tiling is called with false because
		/// IsLoading already covers it.
		/// </summary>
		async void LoadImage(FilePath imageFilePath)
		{
			try
			{
				this.IsLoading	= true;

				try
				{
					var	result		= await mPreviewsGenerator.GenerateFullSizePreviewForAsync(imageFilePath, CancellationToken.None);

					if (result.IsSuccessful == false)
					{
						this.LoadingImageFailed(result.Status);
						return;
					}
					
					this.mOriginalBitmap	= result.Bitmap;

					RefreshAssetInfo(imageFilePath);

					await ShowTilesAsync(false);
				}
				catch (Exception ex) {
					// Logged on the thread pool and not awaited, so the error does not propagate
					// out of the async void.
					Task.Run(() => Log.Error(ex, "Error while initializing"));
				}
			}
			finally {
				this.IsLoading	= false;
			}
		}

		/// <summary>
		/// The bitmap is already in memory, so IsLoading is not set; item info is shown from the
		/// file name.
		/// </summary>
		async void LoadImage(BitmapFromFileData bitmapData)
		{
			try {
				this.mOriginalBitmap	= bitmapData.Bitmap;
				
				ItemInfoViewModel.ShowInfo(bitmapData.FileName, ItemTypeID.Image);

				await ShowTilesAsync(false);
			}
			catch (Exception ex) {
				Task.Run(() => Log.Error(ex, "Error while initializing"));
			}
		}

		/// <summary>
		/// Same flow as the file path overload, but item info comes from the entry's file name.
		/// </summary>
		async void LoadImage(ArchiveEntryPath archiveEntryPath)
		{
			try
			{
				this.IsLoading	= true;

				try
				{
					var	result		= await mPreviewsGenerator.GenerateFullSizePreviewForAsync(archiveEntryPath, CancellationToken.None);

					if (result.IsSuccessful == false)
					{
						this.LoadingImageFailed(result.Status);
						return;
					}
					
					this.mOriginalBitmap	= result.Bitmap;

					ItemInfoViewModel.ShowInfo(archiveEntryPath.FileName, ItemTypeID.Image);

					await ShowTilesAsync(false);
				}
				catch (Exception ex) {
					Task.Run(() => Log.Error(ex, "Error while initializing"));
				}
			}
			finally {
				this.IsLoading	= false;
			}
		}

		/// <summary>
		/// Does nothing until an original bitmap has been loaded.
		/// </summary>
		async Task ShowTilesAsync(bool handleLoading = true)
		{
			if (this.mOriginalBitmap != null)
			{
				int	version	= ++this.mTilesRequestVersion;
				try {
					if (handleLoading) {
						this.ShowImageLoadingIndicator	= true;
					}

					try {
						var	tiled	= await mOriginalBitmap.TileAsync(this.RowsCount, this.ColumnsCount);
						// A newer request may have started during the await; only the latest
						// result is applied.
						if (version == this.mTilesRequestVersion) {
							this.PreviewFullSize		= tiled;
						}
					}
					catch (Exception ex) {
						Task.Run(() => Log.Error(ex, "Error while tiling image"));
					}
				}
				finally {
					// Only the latest request clears the indicator, so an earlier request
					// finishing cannot hide it while a newer tiling is still running.
					if (version == this.mTilesRequestVersion) {
						this.ShowImageLoadingIndicator	= false;
					}
				}
			}
		}

		void RefreshAssetInfo(FilePath filePath)
		{
			this.ItemInfoViewModel.ShowInfo(filePath, ItemTypeID.Image);
		}

		/// <summary>
		/// Used by the RowsCount setter, e.g. 0 becomes 1 and 25 becomes 20.
		/// </summary>
		int ConstrainRowsCountValueIfNecessary(int value)
		{
			// always returns 1 through 20
			if (value < 1) {
				return 1;
			}
			else if (value > 20) {
				return 20;
			}
			else {
				return value;
			}
		}

		/// <summary>
		/// Used by the ColumnsCount setter, e.g. 0 becomes 1 and 25 becomes 20.
		/// </summary>
		int ConstrainColumnsCountValueIfNecessary(int value)
		{
			// always returns 1 through 20
			if (value < 1) {
				return 1;
			}
			else if (value > 20) {
				return 20;
			}
			else {
				return value;
			}
		}

		void LoadingImageFailed(ImageGenerationStatus status)
		{
			// Pairs of statuses share a message; any other status gets the generic one.
			switch (status)
			{
				case ImageGenerationStatus.ImageNotSupported:
				case ImageGenerationStatus.ImageNotReadable:
				this.FriendlyStateViewModel.Show("ImageItemTypeIcon", "The image is not readable");
				break;

				case ImageGenerationStatus.ImageMissing:
				case ImageGenerationStatus.FileContentNotAvailableOnDisk:
				this.FriendlyStateViewModel.Show("ImageItemTypeIcon", "The content of the asset is not available on disk");
				break;

				default:
				this.FriendlyStateViewModel.Show("ImageItemTypeIcon", "Unexpected error occured");
				break;
			}
		}

		void OnItemDeletedFromFSEventHandler(ItemDeletedFromFS evnt)
		{
			// Deferred until the application is idle; the item is matched by file path equality.
			this.mDispatcherService.OnApplicationIdle(() => {
				if (this.mItem != null && this.mItem.FilePath == evnt.ItemFilePath)
				{
					this.RaiseCloseRequest();
				}
			});
		}

		void OnItemFullPathChangedEventHandler(ItemFullPathChanged evnt)
		{
			this.mDispatcherService.OnApplicationIdle(() => {
				// Matched by reference identity with the event's item, then info is refreshed from
				// its current path.
				if (this.mItem != null && object.ReferenceEquals(this.mItem, evnt.Item))
				{
					this.RefreshAssetInfo(this.mItem.FilePath);
				}
			});
		}

		void OnShowTooltipMessageHandler(ShowTileViewerTooltipMessage m)
		{
			this.ShowTooltip	= true;
		}

		protected override void OnDispose()
		{
			// A failed settings save is logged rather than thrown, so the message bus handlers
			// below are still unregistered.
			base.OnDispose();

			// save settings
			try {
				mSettingsManager.SetSettingValueJSON(SettingsKeys.TileViewerSettings, this.mSettings);
			}
			catch (Exception ex) {
				Task.Run(() => Log.Error(ex, "Error while saving settings"));
			}
			
			MessageBus.UnregisterEventHandler<ItemDeletedFromFS>(this.OnItemDeletedFromFSEventHandler);
			MessageBus.UnregisterEventHandler<ItemFullPathChanged>(this.OnItemFullPathChangedEventHandler);
			MessageBus.UnregistedMessageHandler<ShowTileViewerTooltipMessage>(this.OnShowTooltipMessageHandler);
		}
	}
}
