/*
 * Abstract view model for one asset shown in a previews panel, holding its file name, the asset
 * and the values derived from them. The constructor fills the name, format and item type from the
 * file name, without raising notifications. It also builds a PreviewSource backed by the instance
 * itself, so image loading is routed to the subclass's GetImageDataAsync. The bindable properties
 * raise PropertyChanged on assignment, and most of them skip the event when the value is
 * unchanged. Setting IsViewLoaded also calls one of two virtual hooks that subclasses can
 * override.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using Connecter.Model;
using Connecter.Model.BusinessObjects;
using Connecter.IO;

namespace Connecter.ViewModels.PreviewsPanel {
    /// <summary>
    /// Subclasses supply the drag or clipboard payload and the image data; the bindable state is
    /// shared here.
    /// </summary>
    internal abstract class AssetViewModelBase : InputEventHandlingViewModelBase, IPreviewInfo, IDataObjectProvider, IContainVersionControlStatusViewModel, IPreviewSourceAsyncImageDataProvider, ISelectable, IPreviewsPanelAssetViewModel {
		internal FileName FileName { get; private set; }
        public IBaseItem Asset { get; private set; }

        string mName;
        public string Name {
            get { return mName; }
            set {
                // string.Equals compares ordinally, and an unchanged value returns early, so
                // bindings are not notified for a no-op assignment.
                if (string.Equals(mName, value))
                    return;
                mName = value;
                OnPropertyChanged("Name");
            }
        }

		bool mIsSelected;
        public bool IsSelected {
			get { return mIsSelected; }
			set {
				if (mIsSelected == value)
					return;
				mIsSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

        protected string mTooltip;
        public string Tooltip {
            get { return mTooltip; }
            set {
                if (string.Equals(mTooltip, value))
                    return;
                mTooltip = value;
                OnPropertyChanged("Tooltip");
            }
        }

        bool mIsLoading;
        public bool IsLoading {
            get { return mIsLoading; }
            protected set {
                if (mIsLoading == value)
                    return;
                mIsLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        string mFormat;
        public string Format {
            get { return mFormat; }
            set {
                if (string.Equals(mFormat, value))
                    return;
                mFormat = value;
                OnPropertyChanged("Format");
            }
        }

        string mRenderer;
        public string Renderer {
            get { return mRenderer; }
            set {
                if (string.Equals(mRenderer, value))
                    return;
                mRenderer = value;
                OnPropertyChanged("Renderer");
            }
        }

		protected BitmapSource mPreviewThumbnail;
		public BitmapSource PreviewThumbnail {
			get { return mPreviewThumbnail; }
			// This setter has no equality check, so every assignment raises PropertyChanged, even
			// when the same bitmap is assigned again.
			protected set {
				mPreviewThumbnail = value;
				OnPropertyChanged("PreviewThumbnail");
			}
		}

        public ItemTypeID ItemTypeID { get; private set; }

        #region IPreviewInfo interface

        /// <summary>
        /// When read through IPreviewInfo, Name is the full file name value, while the public Name
        /// omits the extension and can be edited.
        /// </summary>
        string IPreviewInfo.Name {
            get { return FileName.Value; }
        }

        /// <summary>
        /// Always null for this kind of preview.
        /// </summary>
        string IPreviewInfo.AssetName {
            get { return null; }
        }

		public PreviewSource PreviewSource { get; private set; }

        protected bool mIsMissing;
        public bool IsMissing {
            get { return mIsMissing; }
            set {
                if (mIsMissing == value)
                    return;
                mIsMissing = value;
                OnPropertyChanged("IsMissing");
            }
        }
        
		protected bool mHasTags;
        public bool HasTags {
            get { return mHasTags; }
            set {
                if (mHasTags == value)
                    return;
                mHasTags = value;
                OnPropertyChanged("HasTags");
            }
        }

        protected string mImagePreviewsCount;
        public string ImagePreviewsCount {
            get { return mImagePreviewsCount; }
            set {
                if (string.Equals(mImagePreviewsCount, value))
                    return;
                mImagePreviewsCount = value;
                OnPropertyChanged("ImagePreviewsCount");
            }
        }

        bool mIsViewLoaded;
        public bool IsViewLoaded {
            get { return mIsViewLoaded; }
            set {
                if (mIsViewLoaded == value)
                    return;
                mIsViewLoaded = value;
                OnPropertyChanged("IsViewLoaded");
				// Runs after the notification and only on an actual change, so each hook fires
				// once per transition.
				OnViewLoadedChanged(mIsViewLoaded);
			}
		}

		private void OnViewLoadedChanged(bool isLoaded) {
			if (isLoaded) {
				OnViewLoaded();
			} else {
				OnViewUnoaded();
			}
        }

        /// <summary>
        /// Empty by default; subclasses override it to react when the view is loaded or unloaded.
        /// </summary>
        protected virtual void OnViewLoaded() {
        }

        protected virtual void OnViewUnoaded() {
        }

		GalleryItemVersionControlStatus mVersionControlStatus;
        public GalleryItemVersionControlStatus VersionControlStatus {
			get { return mVersionControlStatus; }
            set {
				if (mVersionControlStatus == value)
					return;
                mVersionControlStatus = value;
                OnPropertyChanged("VersionControlStatus");
            }
        }

        /// <summary>
        /// Starts as an empty immutable array, so readers get an empty list rather than null before
        /// any assignment; the setter notifies on every assignment.
        /// </summary>
        IReadOnlyList<StatusDetails> mVersionStatuses = ImmutableArray<StatusDetails>.Empty;
        public IReadOnlyList<StatusDetails> VersionStatuses {
            get { return mVersionStatuses; }
            set {
                mVersionStatuses = value;
                OnPropertyChanged("VersionStatuses");
            }
        }

        #endregion


        protected AssetViewModelBase(IItemTypeSystem itemTypeSystem, IBaseItem asset, FileName fileName) {
            Asset = asset;
            FileName = fileName;

            // The backing fields are set directly, so construction raises no PropertyChanged.
            // Format is the extension's dot-less value upper-cased, so png becomes PNG.
            mName = FileName.NameWithoutExtension;
            mFormat = FileName.Extension.ValueWithoutDot.ToUpper();
            // The item type is looked up once, from the extension of the file name passed at
            // construction.
            ItemTypeID = itemTypeSystem.GetItemTypeID(FileName.Extension);

			// The preview source wraps this instance, so image loads are served by the subclass's
			// GetImageDataAsync.
			PreviewSource = PreviewSource.ForAsyncImageDataProvider(this);
		}

        /// <summary>
        /// Name is updated through its setter and so notifies, but FileName raises no notification.
        /// Format and ItemTypeID keep the values computed from the constructor's file name.
        /// </summary>
        protected void ChangeFileName(FileName newFileName) {
            FileName = newFileName;
            Name = FileName.NameWithoutExtension;
		}

		/// <summary>
		/// Returns a WPF DataObject, the payload type used by drag-and-drop and the clipboard.
		/// </summary>
		public abstract DataObject GetDataObject();
		/// <summary>
		/// Supplies the image data for PreviewSource asynchronously; the caller's token allows the
		/// load to be cancelled.
		/// </summary>
		public abstract Task<GetImageDataProviderResult> GetImageDataAsync(CancellationToken cancellation);
    }
}
