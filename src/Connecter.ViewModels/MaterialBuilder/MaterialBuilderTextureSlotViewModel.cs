/*
 * Manages one texture slot of a material builder: it holds the texture source chosen for a single
 * PBR slot type, shows a thumbnail for it and passes changes on to the parent view model. A
 * texture arrives by drag-and-drop or through ChangeTextureAsync. TryLoadTextureFromSourceAsync
 * then builds a thumbnail, and only on success is the source stored and sent to the parent
 * together with PbrSlot. The file system, visualizer, notifications, drag-drop manager and
 * previews provider all come from the parent. PbrSlot stays null until TryAssosiateWitSlot finds a
 * matching slot. File and data thumbnail loads share one cancellation source, so starting a load
 * cancels the one still running.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Connecter.Components.MaterialBuilder;
using Connecter.Components.ModelsVisualizer;
using Connecter.IO;
using Connecter.Model;
using sybelio.Diagnostics;
using sybelio.IO;
using sybelio.Presentation.WPF;
using sybelio.Presentation.WPF.Commands;
using JetBrains.Annotations;

namespace Connecter.ViewModels.MaterialBuilder {
    /// <summary>
    /// OrderingPriority satisfies IOrderable and is fixed when the object is built. Drop handling
    /// comes from overriding the three drop hooks of the base class.
    /// </summary>
    internal class MaterialBuilderTextureSlotViewModel : DropHandlingViewModelBase, IOrderable {

        private readonly MaterialBuilderViewModel mParent;
        /// <summary>
        /// Belongs to the thumbnail load that is currently running, and is null when none is
        /// running. Only CancelCurrentThumbnailLoading and GetNewCancellationToken change it.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;

        private bool mHasTexture;
        private bool mIsAssociatedWithPbrSlot;
        private bool mInspectTexture;
        private bool mIsActive;

        private BitmapSource mThumbnail;
        private ImageStatus mThumbnailStatus;

        /// <summary>
        /// These services are read from the parent on every access rather than cached, so they
        /// follow whatever the parent exposes at that moment.
        /// </summary>
        private IFileSystem FileSystem {
            get { return mParent.FileSystem; }
        }
        private IMaterialVisualizer MaterialVisualizer {
            get { return mParent.MaterialVisualizer; }
        }
        private IPopupNotificationsQueue PopupNotificationsQueue {
            get { return mParent.PopupNotificationsQueue; }
        }
        private IDragDropDataObjectManager DragDropDataObjectManager {
            get { return mParent.DragDropDataObjectManager; }
        }
        internal PbrTextureSlotType SlotType { get; private set; }
        internal TextureSource TextureSource { get; private set; }
        /// <summary>
        /// A new value is built on every read from the current TextureSource and SlotType, so it
        /// reflects later changes to either.
        /// </summary>
        internal PbrTextureSlotSource TextureSlotSource {
            get { return new PbrTextureSlotSource(TextureSource, SlotType); }
        }
        internal IPbrTextureSlot PbrSlot { get; private set; }
        public double OrderingPriority { get; private set; }
        public bool HasTexture {
            get { return mHasTexture; }
            set {
                if (mHasTexture == value) return;
                mHasTexture = value;
                OnPropertyChanged("HasTexture");
            }
        }
        public bool IsAssociatedWithPbrSlot {
            get { return mIsAssociatedWithPbrSlot; }
            set {
                if (mIsAssociatedWithPbrSlot == value) return;
                mIsAssociatedWithPbrSlot = value;
                OnPropertyChanged("IsAssociatedWithPbrSlot");
            }
        }
        public bool InspectTexture {
            get { return mInspectTexture; }
            set {
                if (mInspectTexture == value) return;
                mInspectTexture = value;
                OnPropertyChanged("InspectTexture");
                // The parent is told only after the value has really changed and the change
                // notification has gone out. Clearing this in RemoveTextureAsync therefore also
                // reaches the parent.
                mParent.ChangeTextureInspectionMode(this);
            }
        }
        public string SlotName {
            get { return TextureSlotNameProvider.GetSlotName(SlotType); }
        }
        public bool IsActive {
            get { return mIsActive; }
            set {
                if (mIsActive == value) return;
                mIsActive = value;
                OnPropertyChanged("IsActive");
                OnIsActiveChanged();
            }
        }

        private void OnIsActiveChanged() {
            // The returned task is not awaited, so the setter returns before the parent has
            // applied the status. PbrSlot may still be null here if no slot was associated.
            mParent.ChangeTextureStatusAsync(PbrSlot, IsActive);
        }

        public BitmapSource Thumbnail {
            get { return mThumbnail; }
            set {
                // Unlike the other setters, this one raises PropertyChanged even when the same
                // bitmap is assigned again.
                mThumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }
        public ImageStatus ThumbnailStatus {
            get { return mThumbnailStatus; }
            set {
                if (mThumbnailStatus == value) return;
                mThumbnailStatus = value;
                OnPropertyChanged("ThumbnailStatus");
            }
        }

        public DelegateCommand OpenItemInLightboxCommand { get; private set; }

        private void OpenItemInLightboxAction() {
        }

        public DelegateCommand RemoveTextureCommand { get; private set; }

        [UsedImplicitly]
        public void RemoveTextureCommandAction() {
            // The task is discarded, so the command finishes before removal completes.
            RemoveTextureAsync();
        }

        protected override bool CanEnterDropMode(DataObject data) {
            // Drop mode is allowed under exactly the same test as finishing a drop.
            return CanCompleteDrop(data);
        }
        protected override bool CanCompleteDrop(DataObject data) {
            return data.ContainsArchiveEntries() || DragDropDataObjectManager.HasFilesDropListFromThisApp(data);
        }
        /// <summary>
        /// This is async void because it overrides a base hook. Every exception is therefore caught
        /// here, and logging is pushed to the thread pool.
        /// </summary>
        protected override async void CompleteDrop(DataObject data) {
            try {
                IDropList dropList;
                // A drop list that cannot be read as coming from this app ends the drop quietly,
                // with no notification, even if CanCompleteDrop accepted it as archive entries.
                if (!DragDropDataObjectManager.TryGetDropListIfDraggedFromThisApp(data, out dropList)) return;
                var content = new MaterialBuilderDropListContent(MaterialVisualizer, dropList);

                if (content.HasOnlySupportedImageFiles) {
                    // When several image files are dropped, only the first is used.
                    ChangeTextureAsync(TextureSource.FromFilePath(content.Files.First()));
                }
                else if (content.HasOnlySupportedImageArchiveEntries) {
                    var archiveEntryPath = content.ArchiveEntries.EntryPaths.First();
                    var entryData = await FileSystem.TryReadEntryDataAsync(archiveEntryPath);
                    // An empty read ends the drop with no texture change and no error popup.
                    if (!entryData.Any()) return;
                    ChangeTextureAsync(TextureSource.FromBitmapData(entryData, archiveEntryPath.FileExtension));
                }
                else {
                    // Any other mix of content, for example images together with unsupported
                    // files, is reported as an invalid selection.
                    PopupNotificationsQueue.PushInvalidSelectionError();
                }
            }
            catch (Exception ex) {
                Task.Run(() => Log.Error(ex, "Error while dropping texture"));
            }
        }

        public MaterialBuilderTextureSlotViewModel(MaterialBuilderViewModel parent, PbrTextureSlotType slotType) {
            mParent = parent;
            SlotType = slotType;
            OrderingPriority = TextureSlotOrderingPriorities.Get(SlotType);

            RemoveTextureCommand = new DelegateCommand(RemoveTextureCommandAction);

            OpenItemInLightboxCommand = new DelegateCommand(OpenItemInLightboxAction);

            // A new slot starts with a None source, no texture and no PbrSlot.
            TextureSource = TextureSource.None;
        }

        internal void TryAssosiateWitSlot(IReadOnlyList<IPbrTextureSlot> textureSlots) {
            // The first slot whose converted type equals SlotType is taken. If none matches,
            // PbrSlot becomes null and association is cleared, and IsActive keeps its old value.
            PbrSlot = textureSlots.FirstOrDefault(s => s.SlotType.ToConnecterType() == SlotType);
            IsAssociatedWithPbrSlot = PbrSlot != null;
            // Copying IsActive runs its setter, which forwards the status to the parent when it
            // differs.
            if (IsAssociatedWithPbrSlot) IsActive = PbrSlot.IsActive;
        }
        internal async Task RemoveTextureAsync() {
            // With no texture this does nothing, so a repeated removal never reaches the parent.
            if (!HasTexture) return;
            HasTexture = false;
            InspectTexture = false;
            Thumbnail = null;
            // The source is set to null rather than None, so a later GetState carries null.
            TextureSource = null;
            // Local state is cleared even when no PbrSlot is associated; only the parent call is
            // skipped.
            if (PbrSlot == null) return;
            await mParent.RemoveTextureAsync(PbrSlot);
        }
        internal async Task ChangeTextureAsync(TextureSource source) {
            // Whether the change goes ahead is decided by the thumbnail load. On failure
            // TextureSource and HasTexture keep their old values, and only ThumbnailStatus may
            // have changed.
            var success = await TryLoadTextureFromSourceAsync(source);
            if (success) {
                TextureSource = source;
                if (TextureSource.IsNotNullOrNone()) {
                    HasTexture = true;
                    // The parent call is not awaited and gets PbrSlot as it stands, which may be
                    // null.
                    mParent.ChangeTextureAsync(PbrSlot, TextureSource);
                }
            }
            else {
                PopupNotificationsQueue.PushErrorWhileLoadingTexture();
            }
        }

        /// <summary>
        /// Captures the current values as one state object; Thumbnail is not part of it.
        /// </summary>
        internal MaterialBuilderTextureSlotState GetState() {
            return new MaterialBuilderTextureSlotState(SlotType, TextureSource, IsActive, HasTexture,
                InspectTexture, IsAssociatedWithPbrSlot);
        }

        private void CancelCurrentThumbnailLoading() {
            if (mCancellationTokenSource != null) {
                // The source is cancelled before it is disposed, and the field is set to null so a
                // second call does nothing.
                mCancellationTokenSource.Cancel();
                mCancellationTokenSource.Dispose();
                mCancellationTokenSource = null;
            }
        }
        private CancellationToken GetNewCancellationToken() {
            // The field is overwritten without cancelling the old source, so callers cancel first,
            // as both loaders do.
            mCancellationTokenSource = new CancellationTokenSource();
            return mCancellationTokenSource.Token;
        }

        private async Task<bool> TryLoadTextureFromSourceAsync(TextureSource source) {
            // A Bitmap source is used as the thumbnail directly. Any type not listed returns
            // false, which makes ChangeTextureAsync show a loading error.
            switch (source.Type) {
                case TextureSourceType.Bitmap: {
                    LoadThumbnailFromBitmap(source.Bitmap);
                    return true;
                }
                case TextureSourceType.FilePath: {
                    return await TryLoadThumbnailFromFileAsync(source.FilePath);
                }
                case TextureSourceType.BitmapData: {
                    return await TryLoadThumbnailFromDataAsync(source.BitmapData);
                }
                default: {
                    return false;
                }
            }
        }

        private void LoadThumbnailFromBitmap(BitmapSource bitmap) {
            // Any file or data load still running is cancelled before the ready bitmap is shown.
            CancelCurrentThumbnailLoading();
            Thumbnail = bitmap;
            ThumbnailStatus = ImageStatus.Loaded;
        }
        private async Task<bool> TryLoadThumbnailFromFileAsync(FilePath filePath) {
            CancelCurrentThumbnailLoading(); var cancellationToken = GetNewCancellationToken();
            ThumbnailStatus = ImageStatus.Loading;
            try {
                // The token lets a later load cancel this request while it is still running.
                var result = await mParent.PreviewsProvider.GetThumbnailAsync(filePath, cancellationToken,
                    ThumbnailGenerationFlags.Performance);
                if (result.IsSuccessful) {
                    Thumbnail = result.Image;
                    ThumbnailStatus = ImageStatus.Loaded;
                }
                else if (result.IsImageMissing) {
                    ThumbnailStatus = ImageStatus.Missing;
                }
                else {
                    ThumbnailStatus = ImageStatus.NotLoaded;
                }
            }
            catch {
                // Every exception, cancellation included, leaves the status as NotLoaded, so the
                // method returns false.
                ThumbnailStatus = ImageStatus.NotLoaded;
            }
            // The result is read back from the status; Missing or NotLoaded give false and only
            // Loaded gives true.
            return ThumbnailStatus == ImageStatus.Loaded;
        }
        private async Task<bool> TryLoadThumbnailFromDataAsync(TextureSourceImageData bitmapData) {
            try {
                CancelCurrentThumbnailLoading();
                var cancellationToken = GetNewCancellationToken();
                ThumbnailStatus = ImageStatus.Loading;
                // The stream wraps the given byte array and is disposed only after the awaited
                // thumbnail call has finished.
                using (var stream = new System.IO.MemoryStream(bitmapData.Data)) {
                    var data = await mParent.PreviewsProvider.GetThumbnailAsync(stream,
                        bitmapData.Format, cancellationToken, ThumbnailGenerationFlags.Performance);
                    // Success here depends only on whether a Bitmap came back; this path has no
                    // Missing state.
                    if (data.Bitmap != null) {
                        Thumbnail = data.Bitmap;
                        ThumbnailStatus = ImageStatus.Loaded;
                    }
                    else {
                        ThumbnailStatus = ImageStatus.NotLoaded;
                    }
                }
            }
            catch {
                ThumbnailStatus = ImageStatus.NotLoaded;
            }
            return ThumbnailStatus == ImageStatus.Loaded;
        }

        public override string ToString() {
            // Returns the name of the slot type.
            return SlotType.ToString();
        }
    }
}
