/*
 * Drives a lightbox that shows the previews of one source at a time: a catalog item or web product
 * with image previews, a file path, an in-memory bitmap or an archive entry, optionally stepped
 * through one of three sequence kinds. Each Initialize overload sets mIsInitialized and hands off
 * to a Change method, which disposes the current preview view models, assigns a new
 * LightboxContext and fills mItems. Assigning Context raises ContextChanged and refreshes the info
 * panel and footer. Changes to mItems or to the collection view's current item refresh thumbnail
 * visibility, the "n of m" caption and the prev/next buttons. Sequence and message bus callbacks
 * are queued on the dispatcher, and OnDispose unhooks them.
 */
namespace Connecter.ViewModels.Lightbox
{
	using System;
	using System.Linq;
	using System.Windows;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.ComponentModel.Composition;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Threading.Tasks;

	using sybelio;
	using sybelio.Diagnostics;
	using sybelio.Presentation.WPF.Commands;

	using Connecter;
	using Connecter.Composition;
	using Connecter.Messaging;
	using Connecter.IO;
	using Connecter.Model;
	using Connecter.Model.BusinessObjects;
	using Connecter.Model.BusinessObjects.WebProducts;
	using Connecter.Model.Items;
	using Connecter.Components.Lightbox;
	using Connecter.Components.TileViewer;
	using Connecter.Components.VideoPlayer;
	using Connecter.Components.ModelsVisualizer;
	using Connecter.ViewModels.Items;
	using Connecter.Services;

	/// <summary>
	/// View model class that represents an Item and its associated previews.
	/// Supports multiple previews that the user can navigate between/edit.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[ExportViewModel("LightboxViewModel")]
	class LightboxViewModel : DropHandlingViewModelBase, ILightboxViewModel, IDropHandlingViewModel, ICloseRequestViewModel
	{
		#region Fields

		readonly IItemsManager mItemsManager;
		readonly IPreviewsProvider mPreviewsProvider;
		readonly IItemPreviewsManager mItemPreviewsManager;
		readonly IWebProductPreviewsManager mWebProductPreviewsManager;
		readonly IMessageDialog mMessageDialog;
		readonly IItemTypeSystem mTypeSystem;
		readonly IImagePreviewsApplicationService mImagePreviewsApplicationService;
		readonly IItemsContextMenuCommandsManager mItemsContextMenuCommandsManager;

		readonly ItemsContextSpecificCommands mItemsContextMenuCommands;

		/// <summary>
		/// Item or web product whose previews are listed; its ImagePreviewsChanged is subscribed
		/// while it is current. It stays null unless ChangeItem has run.
		/// </summary>
		IContainsPreviews mEntity;
		/// <summary>
		/// Each Initialize overload sets at most one of these three sequences; NavigatableSequence
		/// returns whichever is non-null.
		/// </summary>
		ILightboxSequence mSequence;
		LightboxFilesSequence mFilePathsSequence;
		LightboxArchiveEntriesSequence mArchiveEntriesSequence;
		/// <summary>
		/// Gates CanExecute of the next and previous preview commands; it is never reset to false.
		/// </summary>
		bool mIsInitialized = false;

		/// <summary>
		/// Starts as an empty LightboxContext, so Context reads made before any Initialize call do
		/// not hit null.
		/// </summary>
		LightboxContext mContext;
		readonly ViewModelRequest mCloseRequest;

		bool mIsLoading;
		/// <summary>
		/// Owns the preview view models shown in the thumbnails area; DisposeItems empties it and
		/// disposes each entry.
		/// </summary>
		readonly ObservableCollection<BaseViewModel> mItems;
		/// <summary>
		/// Sorted by IndexableComprarer rather than insertion order, so position-based moves and
		/// the drop reordering follow that sort; RefreshCollectionView re-applies it.
		/// </summary>
		readonly ListCollectionView mItemsCollectionView;

		int mZoom;
		bool mShowLightboxTooltip;
		LightboxImageContextMenuViewModel mContextMenuViewModel;
		readonly ObservableCollection<IViewModelCommand> mRightSideCommands;
		readonly ListCollectionView mRightSideCommandsCollectionView;

		bool mIsInFullscreen;
		bool mShowThumbnailsArea;
		bool mShouldShowChangeCurrentPreviewButtons;
		string mPrevNextButtonCaptions;
		bool mShouldShowFooter;

		DelegateCommand mNextItemCommand;
		DelegateCommand mPreviousItemCommand;
		DelegateCommand mNextSameTypeItemCommand;
		DelegateCommand mPreviousSameTypeItemCommand;
		DelegateCommand mNextPreviewCommand;
		DelegateCommand mPreviousPreviewCommand;
		DelegateCommand mDeletePreviewCommand;
		DelegateCommand mCloseLightboxTooltipCommand;

		#endregion

		#region Lightbox sequences management

		/// <summary>
		/// Precedence is the generic sequence, then the file sequence, then the archive sequence;
		/// null means the item navigation commands do nothing.
		/// </summary>
		INavigatableLightboxSequence NavigatableSequence
		{
			get
			{
				if (mSequence != null)
					return mSequence;

				if (mFilePathsSequence != null)
					return mFilePathsSequence;

				if (mArchiveEntriesSequence != null)
					return mArchiveEntriesSequence;

				return null;
			}
		}

		/// <summary>
		/// True only in file-sequence mode when that sequence asks for files to be resolved into
		/// catalog items before being shown as plain files.
		/// </summary>
		bool TryToLoadAssetFromFilePath
		{
			get { return mFilePathsSequence != null && mFilePathsSequence.TryToLoadFilesAsAssets; }
		}

		#endregion

		#region Initialization

		internal LightboxContext Context
		{
			get { return mContext; }
			// No equality check: every assignment, even of the same instance, raises
			// ContextChanged and refreshes the info panel and footer.
			set
			{
				mContext = value;
				OnContextChanged();
			}
		}

		internal LightboxSettings LightboxSettings { get; private set; }

		internal IDispatcherService Dispatcher { get; private set; }

		internal IItemTypeSystem TypeSystem
		{
			get { return mTypeSystem; }
		}

		internal IMessageDialog MessageDialog
		{
			get { return mMessageDialog; }
		}

		internal IMessageMediator MessageMediator { get; private set; }

		public bool CanOpenAssetContextMenu
		{
			// Only item contexts have a context menu; files, bitmaps, archive entries and web
			// products do not.
			get { return Context.Item != null; }
		}

		public IViewModelRequest CloseRequest
		{
			get { return mCloseRequest; }
		}

		internal event EventHandler ContextChanged;
		#endregion


		#region Constructor

		/// <summary>
		/// Wires commands, child view models and collection handlers, then subscribes to message
		/// bus traffic that OnDispose later unregisters.
		/// </summary>
		[ImportingConstructor]
		public LightboxViewModel(
			IItemsManager itemsManager,
			IPreviewsProvider previewsProvider,
			IDispatcherService dispatcherService,
			IItemPreviewsManager itemPreviewsManager,
			IWebProductPreviewsManager webproductsPreviewsMngr,
			IMessageDialog messageDialog,
			IItemTypeSystem typeSystem,
			LightboxSettings lightboxSettings,
			IFileBrowserDialog fileBrowserDialog,
			ITileViewerPresenterService tileViewerPresenterService,
			IVideoPlayerPresenterService videoPlayerPresenterService,
			IImagePreviewsApplicationService imagePreviewsApplicationService, 
			IModelsVisualizerPresenterService modelsVisualizerPresenterService,
			IItemsContextMenuCommandsManager itemsContextMenuCommandsManager)
		{
			mItemsManager = itemsManager;
			mPreviewsProvider = previewsProvider;
			Dispatcher = dispatcherService;
			mItemPreviewsManager = itemPreviewsManager;
			mWebProductPreviewsManager = webproductsPreviewsMngr;
			mMessageDialog = messageDialog;
			mTypeSystem = typeSystem;
			LightboxSettings = lightboxSettings;
			mImagePreviewsApplicationService = imagePreviewsApplicationService;
			mItemsContextMenuCommandsManager = itemsContextMenuCommandsManager;

			// Only the preview commands get a CanExecute predicate, so they stay disabled until an
			// Initialize overload has run.
			mNextPreviewCommand = new DelegateCommand(NextPreviewAction, CanNextPreview);
			mPreviousPreviewCommand = new DelegateCommand(PreviousPreviewAction, CanPreviousPreview);

			mNextItemCommand = new DelegateCommand(NextItemAction);
			mPreviousItemCommand = new DelegateCommand(PreviousItemAction);
			mNextSameTypeItemCommand = new DelegateCommand(NextSameTypeItemAction);
			mPreviousSameTypeItemCommand = new DelegateCommand(PreviousSameTypeItemAction);

			mDeletePreviewCommand = new DelegateCommand(DeletePreviewAction);
			mCloseLightboxTooltipCommand = new DelegateCommand(CloseLightboxTooltipAction);

			ItemInfoViewModel = new ItemInfoViewModel();
			AddCustomPreviewsCommand = new AddCustomPreviewVIewModelCommand(this, typeSystem, fileBrowserDialog, itemPreviewsManager, imagePreviewsApplicationService);
			mRightSideCommands = new ObservableCollection<IViewModelCommand>(new IViewModelCommand[]
				{
					new OpenTileViewerViewModelCommand(this, tileViewerPresenterService),
					new OpenModelVisualizerVIewModelCommand(this, modelsVisualizerPresenterService),
					new OpenVideoPlayerViewModelCommand(this, videoPlayerPresenterService),
				});
			mRightSideCommandsCollectionView = new ListCollectionView(mRightSideCommands);

			mItemsContextMenuCommands = ItemsContextSpecificCommands.Create(
				new IItemsContextMenuCommandBase[]
			 	{
					new EntereFullScreenItemsContextMenuCommand(this)
                });

			FriendlyStateViewModel = new FriendlyStateViewModel();
			// Assigned through the field instead of the Context property: the property would run
			// RefreshShouldShowFooter, which reads mItems before it is created on the next line.
			mContext = new LightboxContext();
			mItems = new ObservableCollection<BaseViewModel>();
			mItemsCollectionView = new ListCollectionView(mItems);
			mItemsCollectionView.CustomSort = IndexableComprarer.Instance;
			// Hooked after the collections exist; every add, remove or clear re-evaluates
			// thumbnails, footer, caption and preview buttons.
			mItems.CollectionChanged += OnItemsCollectionChangedEventHandler;
			mItemsCollectionView.CurrentChanged += OnItemsCollectionViewCurrentChangedEventHandler;
			mCloseRequest = new ViewModelRequest(this);


			// The ItemDeletedFromFS handler is not registered here; only Initialize for an
			// IBaseItem adds it.
			MessageBus.RegistedMessageHandler<ShowLightboxTooltipMessage>(OnShowTooltipMessageHandler);
			MessageBus.RegisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
		}

		/// <summary>
		/// ChangeItem is async void, so this returns before any preview loading finishes; obj must
		/// be non-null because ChangeItem dereferences it.
		/// </summary>
		public void Initialize(IContainsPreviews obj)
		{
			mIsInitialized = true;

			// Only file-backed items can be deleted from disk, so only they listen for deletion in
			// order to close the lightbox.
			if (obj is IBaseItem)
				MessageBus.RegisterEventHandler<ItemDeletedFromFS>(OnItemDeletedFromFSEventHandler);

			ChangeItem(obj);
		}

		public void Initialize(FilePath filePath)
		{
			mIsInitialized = true;
			ChangeCurrentFilePath(new LightboxFileData(filePath));
		}

		public void Initialize(BitmapFromFileData bitmapData)
		{
			mIsInitialized = true;
			// ChangeCurrentBitmap does not clear mItems itself, so the old previews are disposed
			// here first.
			DisposeItems();
			ChangeCurrentBitmap(bitmapData);
		}

		public void Initialize(ILightboxSequence sequence)
		{
			mIsInitialized = true;

			mSequence = sequence;
			// Subscribed before the first load so later moves of the sequence reload through
			// OnSequenceCurrentObjectChangedEventHandler.
			mSequence.CurrentObjectChanged += OnSequenceCurrentObjectChangedEventHandler;
			ChangeItem(sequence.CurrentObject);
		}

		public void Initialize(LightboxFilesSequence sequence)
		{
			mIsInitialized = true;

			mFilePathsSequence = sequence;
			mFilePathsSequence.CurrentObjectChanged += OnFilePathsSequenceCurrentObjectChangedEventHandler;
			ChangeCurrentFilePath(mFilePathsSequence.CurrentEntry);
		}

		public void Initialize(LightboxArchiveEntriesSequence sequence)
		{
			mIsInitialized = true;

			mArchiveEntriesSequence = sequence;
			mArchiveEntriesSequence.CurrentObjectChanged += OnArchiveEntriesSequenceCurrentObjectChangedEventHandler;
			ChangeCurrentArchiveEntry(mArchiveEntriesSequence.CurrentArchiveEntry);
		}

		#endregion

		#region Assets management

		/// <summary>
		/// Clears the old previews first so nothing stale stays visible during the await. It then
		/// swaps the ImagePreviewsChanged subscription to the new entity, sets Context for item or
		/// web product entities and builds thumbnails only when the entity reports previews. Other
		/// IContainsPreviews types leave Context as it was.
		/// </summary>
		async void ChangeItem(IContainsPreviews entity)
		{
			DisposeItems();

			if (entity != null && entity is IBaseItem)
			{
				// Runs before the preview count is read, so the count used below reflects previews
				// fetched from the server.
				await LoadItemPreviewsIfNecessaryAsync((IBaseItem)entity);
			}

			// The old entity is unsubscribed only after the await, so its preview events can still
			// arrive while loading.
			if (mEntity != null)
				mEntity.ImagePreviewsChanged -= OnEntityPreviewsChangedEventHandler;

			mEntity = entity;

			mEntity.ImagePreviewsChanged += OnEntityPreviewsChangedEventHandler;

			if (mEntity is IBaseItem)
				Context = new LightboxContext((IBaseItem)mEntity);

			else if (mEntity is IWebProduct)
				Context = new LightboxContext((IWebProduct)mEntity);

			// With zero previews, this shows the "Preview not available" state and no thumbnails
			// are built.
			RefreshFriendlyStateVisibility();

			if (mEntity.ImagePreviewsCount > 0)
				LoadPreviewsFromEntity();
		}

		/// <summary>
		/// In asset mode, it first tries to resolve the path to a catalog item and delegate to
		/// ChangeItem; any exception is swallowed and the entry is then shown as a plain file.
		/// </summary>
		async void ChangeCurrentFilePath(LightboxFileData entry)
		{
			DisposeItems();

			var path = entry.FilePath;
			var result = false;

			if (TryToLoadAssetFromFilePath)
			{
				IsLoading = true;
				try
				{
					var asset = await mItemsManager.GetItemForAsync(path);

					ChangeItem(asset);
					result = true;
				}
				catch (Exception) { }
				finally
				{
					IsLoading = false;
				}
			}

			if (!result)
			{
				// Context is set before the image is added so the collection-changed handler sees
				// the File type and hides the thumbnails area.
				Context = new LightboxContext(entry);

				LightboxImageViewModelBase image = null;
				// GIF files get their own view model type; every other extension uses the standard
				// image file view model.
				if (path.FileExtension.IsGIF())
				{
					image = new LightboxGifImageFileViewModel(path, LightboxSettings, mPreviewsProvider);
				}
				else
				{
					image = new LightboxImageFileViewModel(path, LightboxSettings, mPreviewsProvider);
				}
				mItems.Add(image);
				mItemsCollectionView.MoveCurrentTo(image);

				// A full-size preview supplied with the entry wins over reading the file.
				// Non-image files without one get no full-size load, and the friendly state covers
				// them.
				if (entry.FullSizePreview != null)
					image.SetFullSizePreview(entry.FullSizePreview);

				else if (mTypeSystem.IsImage(Context.FileData.FilePath.FileExtension))
					image.LoadPreviewFullSize();
			}

			RefreshFriendlyStateVisibility();
		}

		void ChangeCurrentBitmap(BitmapFromFileData bitmapData)
		{
			// Context is set before adding, so RefreshShowThumbnails sees Bitmap and hides the
			// thumbnails area.
			Context = new LightboxContext(bitmapData);

			var image = new LightboxBitmapViewModel(bitmapData.Bitmap, LightboxSettings, mPreviewsProvider);
			mItems.Add(image);
			mItemsCollectionView.MoveCurrentTo(image);
			
			// The thumbnail is requested before the full-size image; the archive entry path below
			// uses the same order.
			image.LoadPreviewThumbnail();
			image.LoadPreviewFullSize();
		}

		void ChangeCurrentArchiveEntry(ArchiveEntryPath archiveEntryPath)
		{
			DisposeItems();

			Context = new LightboxContext(archiveEntryPath);

			var image = new LightboxArchiveEntryViewModel(archiveEntryPath, LightboxSettings, mPreviewsProvider);
			mItems.Add(image);
			mItemsCollectionView.MoveCurrentTo(image);
			image.LoadPreviewThumbnail();
			image.LoadPreviewFullSize();
		}

		/// <summary>
		/// Rebuilds mItems from the entity. Item previews are ordered by Index and routed through
		/// CreateThumbnailForItemViewModel, which picks the GIF type where needed. Web product
		/// previews keep their source order. All thumbnails are added, the first becomes current,
		/// all thumbnails load, and only then all full-size images.
		/// </summary>
		void LoadPreviewsFromEntity()
		{
			DisposeItems();
			var previews = new List<LightboxThumbnailBaseViewModel>();
			// Context.Item distinguishes item from web product here; ChangeItem sets Context
			// before calling this.
			if (Context.Item != null)
			{
				var sortedPreviews = mEntity.GetImagePreviews().OrderBy(p => p.Index);
				var enumerable = sortedPreviews.Select(CreateThumbnailForItemViewModel);
				previews.AddRange(enumerable);
			}
			else
			{
				var enumerable = mEntity.GetImagePreviews().Select(img => 
					new LightboxThumbnailForWebProductViewModel(img, this, mWebProductPreviewsManager)
				);
				previews.AddRange(enumerable);
			}

			foreach (var preview in previews)
				mItems.Add(preview);

			if (mItems.Any())
				mItemsCollectionView.MoveCurrentToFirst();

			// The cast holds because DisposeItems emptied mItems at the start and only thumbnail
			// view models were added since.
			foreach (LightboxThumbnailBaseViewModel preview in mItems)
				preview.LoadPreviewThumbnail();

			foreach (LightboxThumbnailBaseViewModel preview in mItems)
				preview.LoadPreviewFullSize();

			// Re-evaluates CanExecute for every navigation and delete command once the new preview
			// set is in place.
			mPreviousPreviewCommand.RaiseCanExecuteChanged();
			mNextPreviewCommand.RaiseCanExecuteChanged();

			mNextItemCommand.RaiseCanExecuteChanged();
			mPreviousItemCommand.RaiseCanExecuteChanged();
			mNextSameTypeItemCommand.RaiseCanExecuteChanged();
			mPreviousSameTypeItemCommand.RaiseCanExecuteChanged();

			mDeletePreviewCommand.RaiseCanExecuteChanged();
		}

		/// <summary>
		/// Icon lookup falls back from the item's type, to the file path's type, to a fixed
		/// geometry key.
		/// </summary>
		string GetFriendlyStateIconID()
		{
			if (Context.Item != null)
				return mTypeSystem.GetItemType(Context.Item).IconID;

			if (Context.FileData != null)
				return mTypeSystem.GetItemType(Context.FileData.FilePath).IconID;

			return "FileIconGeometry";
		}

		#endregion

		/// <summary>
		/// Download the previews from the server if the state suggests so.
		/// This is to make sure the Items has the correct preview count so the lightbox can decide to show/hide features
		/// </summary>
		async Task LoadItemPreviewsIfNecessaryAsync(IBaseItem item)
		{
			// Skipped when the item's previews state says loading isn't required. Failures are
			// swallowed, and IsLoading is cleared in finally either way.
			if (item.PreviewsState.RequiredLoadingOfPreviews())
			{
				IsLoading = true;
				try
				{
					const NativePreviewLoadOptions nativePreviewLoadOptions = NativePreviewLoadOptions.Initialize;

					await mItemPreviewsManager.LoadItemPreviewsAsync(item, nativePreviewLoadOptions, System.Threading.CancellationToken.None);
				}
				catch (Exception) { }
				finally
				{
					IsLoading = false;
				}
			}
		}

		/// <summary>
		/// The footer stays visible as long as there is any preview, the add-custom-preview command
		/// is visible, or any right-side command is visible.
		/// </summary>
		void RefreshShouldShowFooter()
		{
			ShouldShowFooter = mItems.Count > 0 
				|| AddCustomPreviewsCommand.IsVisible 
				|| mRightSideCommands.Any(c => c.IsVisible);
		}

		/// <summary>
		/// Context types not listed in the switch leave ShowThumbnailsArea unchanged.
		/// </summary>
		void RefreshShowThumbnails()
		{
			switch (Context.Type)
			{
				// Thumbnails in ALWAYS shown for web producs
				case LightboxContextType.WebProduct:
					ShowThumbnailsArea = true;
					break;

				// Thumbnails in ALWAYS hidden for these state
				case LightboxContextType.File:
				case LightboxContextType.ArchiveEntry:
				case LightboxContextType.Bitmap:
					ShowThumbnailsArea = false;
					break;

				// Thumbnails are shown/hiden based on the number of previews an Item has
				// and whether the current preview is a custom one
				case LightboxContextType.Item:
					// Example: an item with 3 previews shows thumbnails; an item with one preview
					// shows them only if that preview is custom.
					if (mItems.Count > 1)
						ShowThumbnailsArea = true;

					else if (mItems.Count == 1)
					{
						var model = mItems.First() as LightboxThumbnailForItemViewModel;
						// If the single entry is not a LightboxThumbnailForItemViewModel, the flag
						// keeps its previous value.
						if (model != null)
							ShowThumbnailsArea = model.MainImagePreview is ICustomImagePreview;
					} 

					else
						ShowThumbnailsArea = false;

					break;


			}
		}

		void RefreshPrevNextButtonCaptions()
		{
			// Uses the current preview's own Index rather than its view position: with 3 items and
			// a current preview of Index 1, the caption reads "2 of 3". One item or no current
			// item gives an empty caption.
			if (mItems.Count > 1 && mItemsCollectionView.CurrentItem != null)
				PrevNextButtonCaptions = string.Format("{0} of {1}",
					((PreviewContainingViewModelBase)mItemsCollectionView.CurrentItem).MainImagePreview.Index + 1,
																							 mItems.Count);
			else
				PrevNextButtonCaptions = string.Empty;
		}

		/// <summary>
		/// With an entity, visibility depends only on its preview count. Without one, only File
		/// contexts are evaluated; bitmap and archive contexts leave the friendly state as it was.
		/// </summary>
		void RefreshFriendlyStateVisibility()
		{
			if (mEntity != null)
			{
				if (mEntity.ImagePreviewsCount == 0)
				{
					var iconID = GetFriendlyStateIconID();
					FriendlyStateViewModel.Show(iconID, "Preview not available");
				}
				else
					FriendlyStateViewModel.Hide();
			}
			else if (Context != null)
			{
				if (Context.Type == LightboxContextType.File)
				{
					// A file counts as previewable when its extension is an image type or when a
					// full-size preview came with it.
					if (mTypeSystem.IsImage(Context.FileData.FilePath.FileExtension) || Context.FileData.FullSizePreview != null)
					{
						FriendlyStateViewModel.Hide();
					}
					else
					{
						var iconID = GetFriendlyStateIconID();
						FriendlyStateViewModel.Show(iconID, "Preview not available");
					}
				}
			}
			else
				FriendlyStateViewModel.Hide();
		}

		void RefreshShouldShowChangeCurrentPreviewButtons()
		{
			// Example: 3 previews outside fullscreen shows the buttons; entering fullscreen or
			// having one preview hides them.
			ShouldShowChangeCurrentPreviewButtons = !IsInFullscreen && mItems.Count > 1;
		}

		/// <summary>
		/// Custom or native previews whose file path is a GIF get the GIF thumbnail view model; any
		/// other preview gets the standard item thumbnail.
		/// </summary>
		LightboxThumbnailBaseViewModel CreateThumbnailForItemViewModel(IImagePreview preview)
		{
			if (preview is ICustomImagePreview)
			{
				var customPreview = (ICustomImagePreview)preview;
				if (customPreview.FilePath.FileExtension.IsGIF())
					return new LightboxGifThumbnailForItemViewModel(
						customPreview.FilePath, customPreview, Context.Item, this, mItemPreviewsManager);
			}
			else if (preview is INativeImagePreview)
			{
				var nativePreview = (INativeImagePreview)preview;
				if (nativePreview.FilePath.FileExtension.IsGIF())
					return new LightboxGifThumbnailForItemViewModel(
						nativePreview.FilePath, preview, Context.Item, this, mItemPreviewsManager);
			}

			return new LightboxThumbnailForItemViewModel(preview, Context.Item, this, mItemPreviewsManager);
		}

		/// <summary>
		/// The Bitmap context type has no branch, so the info panel keeps whatever it last showed.
		/// </summary>
		void RefreshAssetInfo()
		{
			if (Context.Type == LightboxContextType.Item)
				ItemInfoViewModel.ShowInfo(Context.Item, mTypeSystem.GetItemTypeID(Context.Item));

			else if (Context.Type == LightboxContextType.WebProduct)
				ItemInfoViewModel.ShowInfo(Context.WebProduct.Name);

			else if (Context.Type == LightboxContextType.File)
				ItemInfoViewModel.ShowInfo(Context.FileData.FilePath, mTypeSystem.GetItemTypeID(Context.FileData.FilePath.FileExtension));

			else if (Context.Type == LightboxContextType.ArchiveEntry)
				ItemInfoViewModel.ShowInfo(Context.ArchiveEntryPath.FileName, mTypeSystem.GetItemTypeID(Context.ArchiveEntryPath.FileExtension));
		}

		void RaiseContextChanged()
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			var eh = ContextChanged;
			if (eh != null)
				eh(this, EventArgs.Empty);
		}

		void DisposeItems()
		{
			if (mItems == null)
				return;

			// The snapshot lets the collection be cleared in one operation before each view model
			// is disposed, so bound views drop the items before disposal.
			var collection = new List<BaseViewModel>(mItems);

			mItems.Clear();

			foreach (BaseViewModel entryVM in collection)
				entryVM.Dispose();
		}

		/// <summary>
		/// Runs on every Context assignment, after the new context is stored.
		/// </summary>
		void OnContextChanged()
		{
			RaiseContextChanged();
			RefreshAssetInfo();
			RefreshShouldShowFooter();
		}

		#region Lightbox commands

		internal void ToggleFullscreen()
		{
			IsInFullscreen = !IsInFullscreen;
		}

		internal void RefreshCollectionView()
		{
			mItemsCollectionView.Refresh();
		}

		/// <summary>
		/// Removal is requested asynchronously from the application service; this method never
		/// touches mItems itself. Failures show an error dialog, and on completion OnPreviewRemoved
		/// moves the current position off the removed thumbnail.
		/// </summary>
		internal void RemovePreview(LightboxThumbnailForItemViewModelBase requestingVM, RemovePreviewsFromItemOptions options)
		{
			var parameters = new RemovePreviewsFromItemParams(
				Context.Item, requestingVM.MainImagePreview, options);

			Task task = mImagePreviewsApplicationService.RemoveImagePreviewsFromItemAsync(parameters);
			task.CaptureContext()
				.OnError(ex =>
				{
					mMessageDialog.ShowError("Could not delete preview :/", "OK");
				})
				.WhenDone(() =>
				{
					OnPreviewRemoved(requestingVM);
				});
		}

		public bool MoveCurrentPreviewTo(int idx)
		{
			// Out-of-range indexes return false without moving; otherwise the collection view's
			// own result is returned.
			if (idx < 0 || idx >= mItemsCollectionView.Count)
				return false;

			return mItemsCollectionView.MoveCurrentToPosition(idx);
		}

		public ItemsContextMenuCommandsData GetContextMenuCommandsData(ItemsContextMenuCommandExecutionContext executionContext)
		{
			// Returns null outside item contexts, which OnKeyDown treats as no shortcut commands.
			if (Context.Item == null)
				return null;

			var supplyResult = new ItemSupplyResult(Context.Item);
			var commandContext = new ItemsContextMenuCommandContext(
				new ItemsContextMenuTarget(supplyResult), executionContext, new[] { supplyResult });

			return new ItemsContextMenuCommandsData(commandContext, mItemsContextMenuCommands);
		}

		public bool OnKeyDown(KeyEventArgs e)
		{
			bool handled = false;

			// Escape is consumed only while in fullscreen, so outside it the key stays unhandled
			// for other listeners.
			if (e.Key == Key.Escape)
			{
				if (IsInFullscreen)
				{
					ExitFullScreen();
					handled = true;
				}
			}
			else if (e.Key == Key.F)
			{
				ToggleFullscreen();
				handled = true;
			}
			else
			{
				// Any other key is tried as a context menu shortcut on the current item;
				// exceptions are logged and the key is reported unhandled.
				var keyCombination = new KeyCombination(e.Key, e.KeyboardDevice.Modifiers);
				try
				{
					var commandsData = GetContextMenuCommandsData(ItemsContextMenuCommandExecutionContext.KeyPress);
					if (commandsData != null)
						handled = mItemsContextMenuCommandsManager.ExecuteCommandFromShortcut(keyCombination, commandsData);
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error while executing command");
				}
			}

			return handled;
		}

		void ExitFullScreen()
		{
			IsInFullscreen = false;
		}

		void OnPreviewRemoved(LightboxThumbnailForItemViewModelBase requestingVM)
		{
			// Moves only when the removed thumbnail is current. Example: with 3 items and the last
			// (position 2) current, it moves back to position 1; otherwise it moves forward.
			if (requestingVM == mItemsCollectionView.CurrentItem)
			{
				if (mItemsCollectionView.CurrentPosition == mItemsCollectionView.Count - 1)
					mItemsCollectionView.MoveCurrentToPrevious();
				else
					mItemsCollectionView.MoveCurrentToNext();
			}
		}

		#endregion

		#region ILightboxSequenceCommands implementation

		public ICommand NextItemCommand
		{
			get { return mNextItemCommand; }
		}
		/// <summary>
		/// Fire and forget: the sequence's CurrentObjectChanged event, not this call, reloads the
		/// lightbox.
		/// </summary>
		void NextItemAction()
		{
			if (NavigatableSequence != null)
				NavigatableSequence.MoveToNextObjectAsync();
		}

		public ICommand PreviousItemCommand
		{
			get { return mPreviousItemCommand; }
		}
		void PreviousItemAction()
		{
			if (NavigatableSequence != null)
				NavigatableSequence.MoveToPreviousObjectAsync();
		}

		public ICommand NextSameTypeItemCommand
		{
			get { return mNextSameTypeItemCommand; }
		}
		void NextSameTypeItemAction()
		{
			if (NavigatableSequence != null)
				NavigatableSequence.MoveToNextObjectOfTheSameTypeAsync();
		}

		public ICommand PreviousSameTypeItemCommand
		{
			get { return mPreviousSameTypeItemCommand; }
		}
		void PreviousSameTypeItemAction()
		{
			if (NavigatableSequence != null)
				NavigatableSequence.MoveToPreviousObjectOfTheSameTypeAsync();
		}

		#endregion

		#region DelegateCommands

		public ICommand NextPreviewCommand
		{
			get { return mNextPreviewCommand; }
		}
		void NextPreviewAction()
		{
			// Wraps around: with Count 3 and position 2, next returns to the first preview.
			if (mItemsCollectionView.CurrentPosition < mItemsCollectionView.Count - 1)
				mItemsCollectionView.MoveCurrentToNext();
			else
				mItemsCollectionView.MoveCurrentToFirst();
		}
		/// <summary>
		/// Depends only on initialization, not on the number of previews.
		/// </summary>
		bool CanNextPreview()
		{
			return mIsInitialized;
		}

		public ICommand PreviousPreviewCommand
		{
			get { return mPreviousPreviewCommand; }
		}
		void PreviousPreviewAction()
		{
			// Wraps around: from position 0, previous jumps to the last preview.
			if (mItemsCollectionView.CurrentPosition > 0)
				mItemsCollectionView.MoveCurrentToPrevious();
			else
				mItemsCollectionView.MoveCurrentToLast();
		}
		bool CanPreviousPreview()
		{
			return mIsInitialized;
		}

		public ICommand DeletePreviewCommand
		{
			get { return mDeletePreviewCommand; }
		}
		void DeletePreviewAction()
		{
			// Only standard item thumbnails that report removal support are deleted; any other
			// current entry is ignored.
			var currItem = mItemsCollectionView.CurrentItem as LightboxThumbnailForItemViewModel;
			if (currItem != null && currItem.IsRemovingPreviewSupported)
				RemovePreview(currItem, RemovePreviewsFromItemOptions.None);
		}

		public ICommand CloseLightboxTooltipCommand
		{
			get { return mCloseLightboxTooltipCommand; }
		}
		void CloseLightboxTooltipAction()
		{
			ShowLightboxTooltip = false;
			// Broadcasts the close so other listeners on the message bus learn the tooltip was
			// dismissed.
			MessageBus.SendMessage<LightboxTooltipClosedMessage>(new LightboxTooltipClosedMessage());
		} 

		#endregion

		#region IDropHandlingViewModel implementation

		protected override bool CanEnterDropMode(DataObject data)
		{
			// Drops are accepted only in item contexts and only when the data carries the lightbox
			// thumbnail drag format.
			return Context.Item != null
				&& data.GetData("Lightbox.Thumbnails.DragFormat") != null;
		}

		protected override bool CanCompleteDrop(DataObject data)
		{
			return Context.Item != null
				&& data.GetData("Lightbox.Thumbnails.DragFormat") != null;
		}

		protected override void OnDragOver(DataObject data)
		{
			DragOverThumbnailAction action = new DragOverThumbnailAction(data);
			action.Execute();
		}

		protected override void CompleteDrop(DataObject data)
		{
			// IsProcessingDrop stays true for the whole update and is reset in finally even if the
			// update throws.
			IsProcessingDrop = true;
			try
			{
				var draggedViewModel = data.GetData("Lightbox.Thumbnails.DragFormat") as LightboxThumbnailForItemViewModelBase;
				// The dragged thumbnail copies its position in the sorted view back into its
				// preview's index.
				if (draggedViewModel != null)
					draggedViewModel.UpdatePreviewIndexFromViewModelIndex();
			}
			finally
			{
				IsProcessingDrop = false;
			}
		}

		#endregion

		public ItemInfoViewModel ItemInfoViewModel { get; private set; }

		public FriendlyStateViewModel FriendlyStateViewModel { get; private set; }

		public LightboxImageContextMenuViewModel ContextMenuViewModel
		{
			get
			{
				// Created lazily on first read; OnDispose disposes it only if it was ever created.
				if (mContextMenuViewModel == null)
					mContextMenuViewModel = new LightboxImageContextMenuViewModel(this);

				return mContextMenuViewModel;
			}
		}

		public ICollectionView RightSideCommands
		{
			get { return mRightSideCommandsCollectionView; }
		}

		public AddCustomPreviewVIewModelCommand AddCustomPreviewsCommand { get; private set; }

		public ICollectionView Items
		{
			get { return mItemsCollectionView; }
		}

		public bool IsInFullscreen
		{
			get { return mIsInFullscreen; }
			private set
			{
				// Same-value assignments are ignored, so the preview buttons are refreshed only on
				// real transitions.
				if (mIsInFullscreen == value)
					return;

				mIsInFullscreen = value;
				OnPropertyChanged("IsInFullscreen");

				OnIsInFullScreenChanged();
			}
		}
		void OnIsInFullScreenChanged()
		{
			RefreshShouldShowChangeCurrentPreviewButtons();
		}

		public bool IsLoading
		{
			get { return mIsLoading; }
			set
			{
				if (mIsLoading == value)
					return;

				mIsLoading = value;
				OnPropertyChanged("IsLoading");
			}
		}

		public int Zoom
		{
			get { return mZoom; }
			set
			{
				if (mZoom == value)
					return;
				mZoom = value;
				OnPropertyChanged("Zoom");
			}
		}

		public bool ShowThumbnailsArea
		{
			get { return mShowThumbnailsArea; }
			set
			{
				if (mShowThumbnailsArea == value)
					return;

				mShowThumbnailsArea = value;
				OnPropertyChanged("ShowThumbnailsArea");
			}
		}

		public bool ShouldShowChangeCurrentPreviewButtons
		{
			get { return mShouldShowChangeCurrentPreviewButtons; }
			set
			{
				if (mShouldShowChangeCurrentPreviewButtons == value)
					return;

				mShouldShowChangeCurrentPreviewButtons = value;
				OnPropertyChanged("ShouldShowChangeCurrentPreviewButtons");
			}
		}

		public string PrevNextButtonCaptions
		{
			get { return mPrevNextButtonCaptions; }
			set
			{
				if (string.Equals(mPrevNextButtonCaptions, value))
					return;

				mPrevNextButtonCaptions = value;
				OnPropertyChanged("PrevNextButtonCaptions");
			}
		}

		public bool ShouldShowFooter
		{
			get { return mShouldShowFooter; }
			set
			{
				if (mShouldShowFooter == value)
					return;

				mShouldShowFooter = value;
				OnPropertyChanged("ShouldShowFooter");
			}
		}

		public bool ShowLightboxTooltip
		{
			get { return mShowLightboxTooltip; }
			set
			{
				if (mShowLightboxTooltip == value)
					return;

				mShowLightboxTooltip = value;
				OnPropertyChanged("ShowLightboxTooltip");
			}
		}

		#region Event Handlers

		void OnSequenceCurrentObjectChangedEventHandler(object sender, EventArgs e)
		{
			// Queued on the dispatcher; the disposed check covers work that runs after the
			// lightbox has closed. A null current object raises the close request instead of
			// loading.
			Dispatcher.QueueWorkAsync(() =>
			{
				if (mIsDisposed)
					return;

				if (mSequence.CurrentObject != null)
					ChangeItem(mSequence.CurrentObject);

				else
					mCloseRequest.Raise();
			});
		}

		void OnFilePathsSequenceCurrentObjectChangedEventHandler(object sender, SingleValueEventArgs<LightboxFileData> e)
		{
			// e.Value is captured now and applied later, so it is the entry reported by this event
			// even if the sequence has moved on by then.
			Dispatcher.QueueWorkAsync(() =>
			{
				if (mIsDisposed)
					return;

				ChangeCurrentFilePath(e.Value);
			});
		}

		void OnArchiveEntriesSequenceCurrentObjectChangedEventHandler(object sender, SingleValueEventArgs<ArchiveEntryPath> e)
		{
			Dispatcher.QueueWorkAsync(() =>
			{
				if (mIsDisposed)
					return;

				ChangeCurrentArchiveEntry(e.Value);
			});
		}

		void OnItemDeletedFromFSEventHandler(ItemDeletedFromFS evnt)
		{
			// Runs at application idle and closes only when the deleted path matches the currently
			// shown item's file path.
			Dispatcher.OnApplicationIdle(() =>
			{
				var item = mEntity as IBaseItem;

				if (item != null && item.FilePath == evnt.ItemFilePath)
					mCloseRequest.Raise();
			});
		}

		void OnItemFullPathChangedEventHandler(ItemFullPathChanged evnt)
		{
			Dispatcher.OnApplicationIdle(() =>
			{
				// Reference equality: only the exact entity instance on display refreshes the info
				// panel.
				if (object.ReferenceEquals(mEntity, evnt.Item))
					RefreshAssetInfo();
			});
		}

		void OnShowTooltipMessageHandler(ShowLightboxTooltipMessage m)
		{
			ShowLightboxTooltip = true;
		}

		void OnEntityPreviewsChangedEventHandler(object sender, ImagePreviewsChangedEventArgs e)
		{
			// Marshalled to the dispatcher because mItems is bound to the UI.
			Dispatcher.BeginInvoke(() =>
			{
				if (e.Action == ImagePreviewsChangeAction.Add)
				{
					// Lazy projection enumerated once by the loop below, so each preview gets
					// exactly one view model.
					var vwModels = e.Previews.Select(img => 
						new LightboxThumbnailForItemViewModel(img, Context.Item, this, mItemPreviewsManager));
					LightboxThumbnailForItemViewModel defaultPreview = null;
					foreach (var vwModel in vwModels)
					{
						// The added preview with Index 0 becomes current; if none has Index 0, the
						// current position is left alone.
						if (vwModel.MainImagePreview.Index == 0)
							defaultPreview = vwModel;

						vwModel.LoadPreviewThumbnail();
						vwModel.LoadPreviewFullSize();
						mItems.Add(vwModel);
					}
					if (defaultPreview != null)
						mItemsCollectionView.MoveCurrentTo(defaultPreview);
      			}

				else if (e.Action == ImagePreviewsChangeAction.Remove)
				{
					foreach (var preview in e.Previews)
					{
						var prv = preview;
						
						// Matches by Equals on MainImagePreview; a preview with no view model is
						// skipped. Each match is removed before it is disposed.
						var vwModel = mItems.OfType<PreviewContainingViewModelBase>().FirstOrDefault(vm => vm.MainImagePreview.Equals(prv));
						if (vwModel != null)
						{
							this.mItems.Remove(vwModel);
							vwModel.Dispose();
						}
					}
				}

				// Runs after either action, so adding the first preview hides "Preview not
				// available" and removing the last shows it.
				RefreshFriendlyStateVisibility();
			});
		}

		void OnItemsCollectionViewCurrentChangedEventHandler(object sender, EventArgs e)
		{
			RefreshPrevNextButtonCaptions();
		}

		/// <summary>
		/// Every collection change re-derives all four item-count-dependent UI flags.
		/// </summary>
		void OnItemsCollectionChangedEventHandler(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			RefreshShowThumbnails();
			RefreshShouldShowFooter();
			RefreshPrevNextButtonCaptions();
			RefreshShouldShowChangeCurrentPreviewButtons();
		}

		#endregion

		#region IDispose implementation
		/// <summary>
		/// Unregisters all three bus handlers, including the deletion handler that only some
		/// Initialize paths registered. It then detaches collection handlers, disposes child view
		/// models and previews, and unsubscribes from whichever sequence was set. Only the generic
		/// sequence is also disposed here.
		/// </summary>
		protected override void OnDispose()
		{
			base.OnDispose();

			MessageBus.UnregisterEventHandler<ItemDeletedFromFS>(OnItemDeletedFromFSEventHandler);
			MessageBus.UnregisterEventHandler<ItemFullPathChanged>(OnItemFullPathChangedEventHandler);
			MessageBus.UnregistedMessageHandler<ShowLightboxTooltipMessage>(OnShowTooltipMessageHandler);

			if (mEntity != null)
				mEntity.ImagePreviewsChanged -= OnEntityPreviewsChangedEventHandler;

			mItems.CollectionChanged -= OnItemsCollectionChangedEventHandler;
			mItemsCollectionView.CurrentChanged -= OnItemsCollectionViewCurrentChangedEventHandler;

			AddCustomPreviewsCommand.Dispose();
			foreach (var command in mRightSideCommands)
			{
				// The cast assumes every right-side command is a BaseViewModel; the three created
				// in the constructor are disposed this way.
				var dispoableCommand = (BaseViewModel)command;
				dispoableCommand.Dispose();
			}

			if (mContextMenuViewModel != null)
				mContextMenuViewModel.Dispose();

			DisposeItems();

			if (mFilePathsSequence != null)
				mFilePathsSequence.CurrentObjectChanged -= OnFilePathsSequenceCurrentObjectChangedEventHandler;

			if (mArchiveEntriesSequence != null)
				mArchiveEntriesSequence.CurrentObjectChanged -= OnArchiveEntriesSequenceCurrentObjectChangedEventHandler;

			if (mSequence != null)
			{
				mSequence.CurrentObjectChanged -= OnSequenceCurrentObjectChangedEventHandler;
				mSequence.Dispose();
			}
		}
		#endregion

		#region IDropHandlingViewModel implementation

		/// <summary>
		/// Exposes the base class's drop state through the interface.
		/// </summary>
		bool IDropHandlingViewModel.IsInDropMode
		{
			get { return this.IsInDropMode; }
		}

		bool IDropHandlingViewModel.IsProcessingDrop
		{
			get { return this.IsProcessingDrop; }
		}
		#endregion
	}
}
