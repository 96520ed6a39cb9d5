/*
 * Represents one external image file shown as a thumbnail in the previews panel, built from a
 * parent tab, an optional asset, its metadata, the file path and a bitmap that is already loaded.
 * The display name comes from the file name, and the preview source comes from the path. A double
 * click or the Enter key opens the lightbox over every thumbnail path the parent reports, starting
 * at this file. The parent also supplies the dispatcher and message mediator for the context menu,
 * which is created on first use and disposed with this view model.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Windows.Input;
using System.Windows.Media.Imaging;

using Connecter.Components.Lightbox;
using Connecter.IO;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.Services;

using sybelio.Diagnostics;
using sybelio.Threading;

namespace Connecter.ViewModels.PreviewsPanel
{
    [Export(typeof(IPreviewsPanelExternalFileViewModel))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    class ExternalFileViewModel : BaseViewModel, IPreviewInfo, IFluidPreviewsPanelElement, IPreviewsPanelExternalFileViewModel, IContextMenuSupportingViewModel
    {
        private string mName;
        private bool mIsSelected;
        /// <summary>
        /// The constructor assigns this field directly, so the initial thumbnail raises no change
        /// notification.
        /// </summary>
        protected BitmapSource mPreviewThumbnail;
        private ExternalFileContextMenuViewModel mContextMenuViewModel;

        internal FilePath ThumbnailFilePath
        {
            get;
            set;
        }

        internal IMaxAssetMetadata AssetsMetadata
        {
            get;
            private set;
        }

        internal ExternalFilesTabViewModel Parent
        {
            get;
            private set;
        }

        public IBaseItem Asset
        {
            get;
            private set;
        }

        public string Name
        {
            get
            {
                return mName;
            }
            set
            {
                // String.Equals accepts nulls, and returning early on an equal value avoids a
                // redundant PropertyChanged.
                if (String.Equals(mName, value))
                {
                    return;
                }
                mName = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsSelected
        {
            get { return this.mIsSelected; }
            set
            {
                if (this.mIsSelected == value) { return; }
                this.mIsSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public BitmapSource PreviewThumbnail
        {
            get { return this.mPreviewThumbnail; }
            set
            {
                // There is no equality check here, so every assignment raises PropertyChanged,
                // even with the same bitmap.
                this.mPreviewThumbnail = value;
                this.OnPropertyChanged("PreviewThumbnail");
            }
        }

        ICommonContextMenuViewModel IContextMenuSupportingViewModel.ContextMenuViewModel => ContextMenuViewModel;

        public ExternalFileContextMenuViewModel ContextMenuViewModel
        {
            get
            {
                // The menu is created on first access and needs Parent and its services in place;
                // OnDispose disposes it only if it was ever created.
                if (mContextMenuViewModel == null)
                {
                    mContextMenuViewModel = new ExternalFileContextMenuViewModel(Parent.DispatcherService, Parent.MessageMediator, this);
                }
                return mContextMenuViewModel;
            }
        }

        double IFluidPreviewsPanelElement.Width
        {
            // The fluid panel lays elements out by the thumbnail's pixel size, so a 320x240 bitmap
            // gives a width of 320 and a height of 240.
            get { return this.PreviewThumbnail.PixelWidth; }
        }

        double IFluidPreviewsPanelElement.Height
        {
            get { return this.PreviewThumbnail.PixelHeight; }
        }

        string IPreviewInfo.AssetName
        {
            get { return null; }
        }

        public PreviewSource PreviewSource
        {
            get;
            private set;
        }

        public ExternalFileViewModel(ExternalFilesTabViewModel parentViewModel, IBaseItem asset, IMaxAssetMetadata maxAssetMetadata, FilePath thumbnailFilePath, BitmapSource thumbnail)
        {
            this.Asset = asset;
            this.AssetsMetadata = maxAssetMetadata;
            this.Parent = parentViewModel;
            this.ThumbnailFilePath = thumbnailFilePath;
            this.mPreviewThumbnail = thumbnail;
            // Name starts as the thumbnail's file name, which is also what ExternalFilesComparer
            // sorts on.
            this.mName = thumbnailFilePath.FileName.Value;
            this.PreviewSource = PreviewSource.FromFilePath(this.ThumbnailFilePath);
        }

        public bool OnMouseDown(MouseButtonEventArgs e)
        {
            // really, really simple implementation, but if we have some drag & drop in the future, we can't be sure
            // if a double click was coming.
            if (e.ClickCount == 2)
            {
                ViewInLightbox();
                // Returning true marks the event as handled; a single click returns false so the
                // caller can keep processing it.
                return true;
            }
            return false;
        }

        public bool OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                ViewInLightbox();
                return true;
            }
            return false;
        }

        internal void ViewInLightbox()
        {
            try
            {
                // The sequence is built from a snapshot of the parent's thumbnail paths and starts
                // at this file. Any exception is logged rather than rethrown, so a failed open
                // leaves the panel running.
                LightboxFilesSequence seq = new LightboxFilesSequence(Parent.GetThumbnailPaths().ToImmutableArray(), ThumbnailFilePath, false);
                Parent.LightboxService.Show(seq);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "exception while trying to view for: {0}", this.ThumbnailFilePath);
            }
        }


        protected override void OnDispose()
        {
            // The base is disposed first, then the context menu if one was created.
            base.OnDispose();

            if (mContextMenuViewModel != null)
            {
                mContextMenuViewModel.Dispose();
            }
        }
    }
}
