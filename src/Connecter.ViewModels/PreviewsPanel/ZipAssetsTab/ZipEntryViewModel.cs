/*
 * View model for one entry of a zip archive listed in the previews tab of its parent. The entry
 * bytes given at construction serve the thumbnail load and early image requests, then are dropped,
 * after which image data is read again by opening the archive through the parent's file content
 * service and looking the entry up by its full name. Double-clicking opens a lightbox over the
 * parent's ordered entries and keeps the parent's selection on whichever entry the lightbox shows.
 * Services, selection and the current asset are all read from the parent.
 */
using System;
using System.Collections.Immutable;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Connecter.Components.Lightbox;
using Connecter.Input;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.ViewModels.Commands;
using sybelio;
using sybelio.Diagnostics;
using System.Linq;


namespace Connecter.ViewModels.PreviewsPanel.ZipAssetsTab {
#region ZipEntryViewModel Class

internal class ZipEntryViewModel : AssetViewModelBase, IContextMenuSupportingViewModel
	{
		private readonly CancellationToken mCancellationToken;

		/// <summary>
		/// Entry bytes from the constructor; cleared once LoadThumbnail ends, whatever its outcome,
		/// and on dispose.
		/// </summary>
		private byte[] mData;

		/// <summary>
		/// OnViewLoaded can run more than once, so this flag limits the thumbnail load to the first
		/// call.
		/// </summary>
		private bool mIsInitialized;

		private CommonContextMenuViewModel mContextMenuViewModel;

		#region Properties

        internal ZipAssetsTabViewModel Parent { get; private set; }

        internal string EntryFullName { get; private set; }

        /// <summary>
        /// Built anew on each get from the parent's current asset, so it follows whatever asset the
        /// parent holds at call time.
        /// </summary>
        internal ArchiveEntryPath ZipArchiveEntryPath {
            get {
                return new ArchiveEntryPath(Parent.CurrentAsset.FilePath, EntryFullName);
            }
        }

        internal IFileContentService FileContentService {
            get {
                return Parent.FileContentService;
            }
        }

        public ICommonContextMenuViewModel ContextMenuViewModel
        {
            get
            {
                // Built lazily on first use, then reused until OnDispose disposes it; the two
                // extract commands differ only in the flag for a separate folder.
                if (mContextMenuViewModel == null)
                {
                    mContextMenuViewModel = new CommonContextMenuViewModel(
                        new PreviewSelectionContextMenuCommand(this),
                        new TileImageContextMenuCommand(this),
                        new CompareImagesContextMenuCommand(this),
                        new SeparatorViewModel(),
                        new ExtractToCurrentFolderContextMenuCommand(this, "Extract to Same Folder", false),
                        new ExtractToCurrentFolderContextMenuCommand(this, "Extract to a Separate Folder", true),
                        new ExtractToFolderContextMenuCommand(this)
                    );
                }
                return mContextMenuViewModel;
            }
        }

		#endregion

		#region Constructors

		public ZipEntryViewModel(ZipAssetsTabViewModel parent, IBaseItem item, string entryFullName, string entryName, byte[] data, CancellationToken cancellationToken) :
			base(parent.ItemTypeSystem, item, entryName.ToFileName()) {
            Parent = parent;
			EntryFullName = entryFullName;
			mData = data;
			mCancellationToken = cancellationToken;

			// Tooltip shows the entry's full path inside the archive in file-system form.
			mTooltip = entryFullName.ToFileSystemPath();
        }

		#endregion

		#region Methods

		#region Overrides of AssetViewModelBase

		protected override void OnViewLoaded() {
			base.OnViewLoaded();

			if (mIsInitialized)
				return;
			mIsInitialized = true;

			LoadThumbnail();
		}

        public override DataObject GetDataObject()
        {
            return Parent.DragDropDataObjectManager.CreateDataObject(GetDragInfo());
        }

        public override async Task<GetImageDataProviderResult> GetImageDataAsync(CancellationToken cancellation) {
			// Until mData is cleared the in-memory bytes are returned directly; afterwards the
			// entry is read from the archive.
			if (mData != null)
				return GetImageDataProviderResult.WithData(mData, FileName.Extension);

            return await GetFileDataFromArchiveAsync(cancellation).ConfigureAwait(false);
		}

		#endregion

		public override bool MouseButtonDown(MouseButtonInputEvent mouseButtonInputEvent) {
			if (mouseButtonInputEvent.IsLeftButtonDoubleClick) {
				// A double-click covers every entry rather than just the selection, and returning
				// true marks the event handled.
				TryOpenLightbox(false);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Being async void, it catches and logs every exception itself, because no caller can
		/// observe them.
		/// </summary>
		internal async void TryOpenLightbox(bool onlyForSelection)
        {
			try { 
                var archiveEntriesToProcess = ImmutableArray<ArchiveEntryPath>.Empty;
				if (onlyForSelection) {
					archiveEntriesToProcess = Parent.SelectedItemsInternal.Select(vm => vm.ZipArchiveEntryPath).ToImmutableArray();
				} else {
					archiveEntriesToProcess = Parent.EnumerateOrderedItemsInternal.Select(vm => vm.ZipArchiveEntryPath).ToImmutableArray();
				}

				// Falls back to the default value when no listed entry has this full name, for
				// example when this item is not selected in selection-only mode.
				var currentArchiveEntry = archiveEntriesToProcess.FirstOrDefault(e => e.FullName == EntryFullName);

                var seq = new LightboxArchiveEntriesSequence(archiveEntriesToProcess, currentArchiveEntry);

				// The selection-sync handler is attached only for the full list and detached in
				// the finally block once the lightbox closes.
				if (!onlyForSelection)
                    seq.CurrentObjectChanged += OnLightboxSequenceCurrentObjectChangedEventHandler;
                try {
                    await Parent.LightboxPresenterService.ShowAsync(seq).ConfigureAwait(false);
                }finally {
                    if (!onlyForSelection)
						seq.CurrentObjectChanged -= OnLightboxSequenceCurrentObjectChangedEventHandler;
                }
            }
            catch (Exception ex) {
                Log.Error(ex, "Error while opening lightbox");
            }
        }

		private async void LoadThumbnail()
        {
			try
			{
				// don't load thumbnails for raster images here as we can load them directly using the UI
				if (!Parent.PreviewsProvider.SupportedImageFormats.Contains(FileName.Extension))
					return;

				// The inner finally resets IsLoading even when the thumbnail call fails or is
				// cancelled.
				IsLoading = true;
				try {
					var thumbnailData = await Parent.PreviewsProvider.GetThumbnailAsync(mData, FileName.Extension, mCancellationToken, ThumbnailGenerationFlags.Performance);
					if (thumbnailData.Bitmap != null)
						PreviewThumbnail = thumbnailData.Bitmap;
				}
				finally {
					IsLoading = false;
				}
			}
			catch (OperationCanceledException)
			{
			}
			catch (Exception)
			{
			}
			finally
			{
				// Runs after the early return too, so from here on GetImageDataAsync always reads
				// from the archive.
				mData = null;
			}
		}

		private ArchiveEntriesList GetDragInfo()
		{
			// The drag carries every selected entry of the parent, not only this one.
			return new ArchiveEntriesList(Asset.FilePath, Parent.SelectedItemsInternal.Select(i => i.EntryFullName).ToArray());
		}

        private Task<GetImageDataProviderResult> GetFileDataFromArchiveAsync(CancellationToken cancellation) {
            return FileContentService.OpenZipArchiveForReadingAsync(Asset.FilePath, cancellation, async (zipArchive, ct) => {
                var zipArchiveEntry = zipArchive.GetEntry(EntryFullName);
                // An entry that is no longer in the archive gives a result without data instead of
                // an exception.
                if (zipArchiveEntry == null)
                    return GetImageDataProviderResult.WithoutImageData;

                byte[] entryBytes = await zipArchiveEntry.GetDataAsync(false).ConfigureAwait(false);

				// Checked after the read so that a cancelled request returns no data.
				ct.ThrowIfCancellationRequested();

                return GetImageDataProviderResult.WithData(entryBytes, FileName.Extension);
            });
        }
        
        private void OnLightboxSequenceCurrentObjectChangedEventHandler(object sender, SingleValueEventArgs<ArchiveEntryPath> e) {
            // Exactly the entry shown in the lightbox stays selected; all others are deselected.
            foreach (var vm in Parent.ItemsInternal)
                vm.IsSelected = string.Equals(vm.EntryFullName, e.Value.FullName);
        }

        protected override void OnDispose()
        {
            base.OnDispose();
			// Drops the bytes and the lazily built context menu so neither outlives this view
			// model.
			mData = null;
            if (mContextMenuViewModel != null)
                mContextMenuViewModel.Dispose();
        }

		#endregion
	}

	#endregion
}
