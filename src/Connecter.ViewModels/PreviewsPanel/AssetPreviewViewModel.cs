/*
 * Represents one preview image of an asset in a gallery tab, holding the asset, the preview, its
 * thumbnail and an ordering priority. Its layout size comes from the thumbnail's pixel size, or is
 * 500 by 100 when there is no thumbnail. A double click, the Return key or the menu's "Preview"
 * command opens the lightbox over the parent tab's assets at this preview's index, using services
 * taken from the parent. The context menu is built on first access and disposed together with this
 * object.
 */
using System;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Connecter.Components.Lightbox;
using Connecter.Model.BusinessObjects;
using sybelio.Diagnostics;

namespace Connecter.ViewModels.PreviewsPanel
{
	internal class AssetPreviewViewModel : BaseViewModel, IPreviewsPanelGalleryPreviewViewModel, IFluidPreviewsPanelElement, IPreviewInfo, IContextMenuSupportingViewModel
	{
		private readonly double mWidth;

		private readonly double mHeight;

		private bool mIsSelected;

		protected BitmapSource mPreviewThumbnail;

		private AssetPreviewContextMenuViewModel mContextMenuViewModel;

		private bool mIsPreviewMissing;

		public AssetGalleryTabViewModel Parent
		{
			get;
			private set;
		}

		public IBaseItem Asset
		{
			get;
			private set;
		}

		public IItemPreview Preview
		{
			get;
			private set;
		}

		public int AssetOrderingPriority
		{
			get;
			private set;
		}

		public int Index
		{
			get { return Preview.Index; }
		}

		public string FileName
		{
			get { return Preview.FilePath.FileName.Value; }
		}

		public bool IsSelected
		{
			get
			{
				return mIsSelected;
			}
			set
			{
				if (mIsSelected == value) return;
				mIsSelected = value;
				OnPropertyChanged(nameof(IsSelected));
			}
		}

		public BitmapSource PreviewThumbnail
		{
			get
			{
				return mPreviewThumbnail;
			}
			set
			{
				mPreviewThumbnail = value;
				OnPropertyChanged(nameof(PreviewThumbnail));
			}
		}

		public AssetPreviewContextMenuViewModel ContextMenuViewModel
		{
			get
			{
				// Built lazily from the parent's dispatcher and messaging services, so a preview
				// that is never right-clicked never creates its commands.
				if (mContextMenuViewModel == null)
					mContextMenuViewModel = new AssetPreviewContextMenuViewModel(Parent.mDispatcherService, Parent.mMessageMediator, this);
				return mContextMenuViewModel;
			}
		}

		ICommonContextMenuViewModel IContextMenuSupportingViewModel.ContextMenuViewModel => ContextMenuViewModel;

		public bool IsPreviewMissing
		{
			get
			{
				return mIsPreviewMissing;
			}
			set
			{
				if (mIsPreviewMissing == value) return;
				mIsPreviewMissing = value;
				OnPropertyChanged(nameof(IsPreviewMissing));
			}
		}

		double IFluidPreviewsPanelElement.Width
		{
			get
			{
				return mWidth;
			}
		}

		double IFluidPreviewsPanelElement.Height
		{
			get
			{
				return mHeight;
			}
		}

		string IPreviewInfo.Name
		{
			get
			{
				// Native previews report no name, while every other preview type reports its own
				// file name.
				if (Preview.Type != ItemPreviewType.Native)
					return Preview.FilePath.FileName.Value;
				return null;
			}
		}

		string IPreviewInfo.AssetName
		{
			get { return Asset.FileName.Value; }
		}

		public PreviewSource PreviewSource { get; private set; }

		public AssetPreviewViewModel(AssetGalleryTabViewModel assetGalleryTabViewModel, IBaseItem asset, IItemPreview preview, BitmapSource thumbnail, int assetOrderingPriority)
		{
			Parent = assetGalleryTabViewModel;
			Asset = asset;
			Preview = preview;
			mPreviewThumbnail = thumbnail;
			AssetOrderingPriority = assetOrderingPriority;

			// The missing flag is set on the field, so no change notification is raised during
			// construction; the fixed 500 by 100 size gives the panel a placeholder to lay out.
			if (thumbnail == null)
			{
				mIsPreviewMissing = true;
				mWidth = 500;
				mHeight = 100;
			}
			else
			{
				mWidth = thumbnail.PixelWidth;
				mHeight = thumbnail.PixelHeight;
			}

			PreviewSource = Connecter.PreviewSource.FromPreview(preview);
		}

		public bool OnMouseDown(MouseButtonEventArgs e)
		{
			// Only a ClickCount of exactly 2 opens the lightbox; single or triple clicks return
			// false so the caller may handle them.
			if (e.ClickCount != 2)
				return false;
			ViewInLightbox();
			return true;
		}

		public bool OnKeyDown(KeyEventArgs e)
		{
			if (e.Key != Key.Return)
				return false;
			ViewInLightbox();
			return true;
		}

		internal void ViewInLightbox()
		{
			try
			{
				var parent = Parent;

				// The sequence covers all assets of the parent tab and starts at this asset, and
				// Preview.Index then picks which of its previews is shown first.
				var itemsSequence = new ItemsLightboxSequence(parent.Assets, Asset, parent.mItemTypeSystem);

				parent.mLightboxService.Show(itemsSequence, Preview.Index);
			}
			catch (Exception ex)
			{
				// Errors are logged and not rethrown, so a failure never escapes the mouse, key or
				// menu handler.
				Log.Error(ex, "exception while trying to view for: {0}", Preview.FilePath);
			}
		}

		protected override void OnDispose()
		{
			base.OnDispose();
			// The context menu exists only if it was ever accessed, so it is disposed only in that
			// case.
			if (mContextMenuViewModel != null)
				mContextMenuViewModel.Dispose();
		}
	}
}
