/*
 * Holds a thumbnail and a full-size bitmap, each with its own load status, for a view model whose
 * image dimensions come from the subclass's MainImagePreview, and derives width, height and
 * proportions from that preview. Subclasses fill bitmaps and statuses through protected setters.
 * Each status change raises PropertyChanged and then an overridable hook that fires a typed event
 * carrying the old and new status. Index records the position in a parent collection and calls
 * OnIndexChanged after notifying.
 */
namespace Connecter.ViewModels
{
	using Connecter;
	using Connecter.Model;
	using Connecter.Model.BusinessObjects;
	using Connecter.Services;
	using Connecter.UI;
	using Connecter.ViewModels;
	using sybelio;
	using sybelio.Media;
	using System;

	using Imaging = System.Windows.Media.Imaging;


	/// <summary>
	/// Common implementation for preview containing viewmodels.
	/// </summary>
	internal abstract class PreviewContainingViewModelBase : BaseViewModel, IPreviewContainingViewModel, IIndexable
	{
		#region Fields

	    /// <summary>
	    /// Protected, so subclasses can assign it directly; doing so skips the notification and the
	    /// OnIndexChanged call that the Index setter makes.
	    /// </summary>
	    protected int mIndex;
		private Imaging.BitmapSource mPreviewThumbnail;
		private Imaging.BitmapSource mPreviewFullSize;

        private ImageStatus mPreviewThumbnailStatus;
        private ImageStatus mPreviewFullSizeStatus;
		#endregion

		#region Properties

		public abstract IImagePreview MainImagePreview { get; }

		/// <summary>
		/// The index of the viewmodel in the parent collection.
		/// </summary>
		public int Index
		{
			get { return mIndex; }
			set
			{
				// Assigning the same index does nothing: there is no PropertyChanged and no
				// OnIndexChanged call.
				if (mIndex == value)
					return;

				mIndex = value;
				OnPropertyChanged("Index");
				OnIndexChanged();
			}
		}

	    /// <summary>
	    /// Hook for subclasses, run after the Index change notification has been raised.
	    /// </summary>
	    protected virtual void OnIndexChanged()
	    {
	    }


	    /// <summary>
        /// Gets the thumbnail image.
        /// </summary>
        public Imaging.BitmapSource PreviewThumbnail
        {
            get
            {
                return mPreviewThumbnail;
            }
            protected set
            {
                // There is no equality check here, so every assignment raises PropertyChanged,
                // even when the same bitmap is set again.
                mPreviewThumbnail = value;
                OnPropertyChanged("PreviewThumbnail");
            }
        }


        /// <summary>
        /// Gets the full size image.
        /// </summary>
        public Imaging.BitmapSource PreviewFullSize
        {
            get
            {
                return mPreviewFullSize;
            }
            protected set
            {
                mPreviewFullSize = value;
                OnPropertyChanged("PreviewFullSize");
            }
        }

        public ImageStatus PreviewThumbnailStatus
    	{
            get
            {
                return mPreviewThumbnailStatus;
            }
            protected set
            {
                if (mPreviewThumbnailStatus == value)
                    return;

                // The old status is saved before it is overwritten so the event can report both
                // values; PropertyChanged fires before the typed event.
                var old = mPreviewThumbnailStatus;
                mPreviewThumbnailStatus = value;
                OnPropertyChanged("PreviewThumbnailStatus");
                OnPreviewThumbnailStatusChanged(old, value);
            }
    	}

        /// <summary>
        /// Status for <see cref="PreviewFullSize"/>
        /// </summary>
        public ImageStatus PreviewFullSizeStatus
    	{
            get
            {
                return mPreviewFullSizeStatus;
            }
            protected set
            {
                if (mPreviewFullSizeStatus == value)
                    return;

                var old = mPreviewFullSizeStatus;
                mPreviewFullSizeStatus = value;
                OnPropertyChanged("PreviewFullSizeStatus");
                OnPreviewFullSizeStatusChanged(old, value);
            }
    	}

        protected virtual void OnPreviewThumbnailStatusChanged(ImageStatus oldstatus, ImageStatus newstatus)
        {
            // Copying the delegate first means a handler removed on another thread after the null
            // check cannot cause a call through null.
            var handlers = PreviewThumbnailStatusChanged;
            if (handlers != null)
                handlers(this, new ImageStatusChangedEventArgs(oldstatus, newstatus));
        }
        protected virtual void OnPreviewFullSizeStatusChanged(ImageStatus oldstatus, ImageStatus newstatus)
        {
            var handlers = PreviewFullSizeStatusChanged;
            if (handlers != null)
                handlers(this, new ImageStatusChangedEventArgs(oldstatus, newstatus));
        }

        public ImageProportions PreviewProportions
        {
            get
            {
                if (MainImagePreview == null)
                    return ImageProportions.Square;

                // Width over height; the cast keeps the ratio fractional if the sizes are
                // integers. For example, 1920 by 1080 gives about 1.78, which is Landscape, while
                // 600 by 800 gives 0.75, which is Portrait.
                var aspectRatio = (double)MainImagePreview.Width / MainImagePreview.Height;

                // This check comes before the greater-than test, so any ratio DoubleUtil treats as
                // one gives Square and never reaches Landscape.
                if (DoubleUtil.IsOne(aspectRatio))
                    return ImageProportions.Square;

                if (DoubleUtil.GreaterThan(aspectRatio, 1.0))
                    return ImageProportions.Landscape;

                return ImageProportions.Portrait;
            }
        }

        public double PreviewWidth
        {
            get
            {
                // Returns NaN rather than zero, so callers can tell that there is no preview to
                // take a size from.
                if (MainImagePreview == null)
                    return double.NaN;
                return MainImagePreview.Width;
            }
        }

        public double PreviewHeight
        {
            get
            {
                if (MainImagePreview == null)
                    return double.NaN;
                return MainImagePreview.Height;
            }
        }

		#endregion Properties

        #region Events
        public event ImageStatusChangedEventHandler PreviewThumbnailStatusChanged;
        public event ImageStatusChangedEventHandler PreviewFullSizeStatusChanged;
        #endregion
        #region Constructors

        protected PreviewContainingViewModelBase()
		{
		}

		#endregion Constructors

        #region Methods

        public override string ToString()
        {
	        // Produces the runtime type name followed by the preview's own string form.
	        return $"{GetType().Name} for {MainImagePreview}";
        }
        #endregion
	}
}
