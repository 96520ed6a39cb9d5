/*
 * Holds the previews panel settings as change-notifying properties: visibility, a maximum number
 * of previews per row, and a breakpoints flag that starts true. Four boolean flags pick 2, 3, 4 or
 * 5 previews per row, and setting one of them to true also writes MaxPreviewsPerRowCount through
 * its setter, which raises its own notification. Every setter returns early when the value is
 * unchanged, so repeated writes raise no notification.
 */
namespace Connecter.ViewModels.PreviewsPanel
{
    internal class PreviewsPanelSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Starting value of MaxPreviewsPerRowCount. It equals what ThreePreviewPerRow selects, yet
        /// that flag itself starts false.
        /// </summary>
        private const int DefaultPreviewsPerRowCount = 3;
        private bool mIsVisible;
        private int mMaxPreviewsPerRowCount = DefaultPreviewsPerRowCount;
        private bool mUseBreakpoints = true;
        private bool mTwoPreviewPerRow;
        private bool mThreePreviewPerRow;
        private bool mFourPreviewPerRow;
        private bool mFivePreviewPerRow;

        public bool IsVisible
        {
            get { return mIsVisible; }
            set
            {
                if (mIsVisible == value) return;
                mIsVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        /// <summary>
        /// The four per-row flag setters also write this property. For example, setting
        /// FourPreviewPerRow to true moves the count from 3 to 4 and raises a notification for
        /// FourPreviewPerRow and then one for this property.
        /// </summary>
        public int MaxPreviewsPerRowCount
        {
            get { return mMaxPreviewsPerRowCount; }
            set
            {
                if (mMaxPreviewsPerRowCount == value) return;
                mMaxPreviewsPerRowCount = value;
                OnPropertyChanged("MaxPreviewsPerRowCount");
            }
        }

        public bool UseBreakpoints
        {
            get { return mUseBreakpoints; }
            set
            {
                if (mUseBreakpoints == value) return;
                mUseBreakpoints = value;
                OnPropertyChanged("UseBreakpoints");
            }
        }

        public bool TwoPreviewPerRow
        {
            get { return mTwoPreviewPerRow; }
            set
            {
                if (mTwoPreviewPerRow == value) return;
                mTwoPreviewPerRow = value;
                OnPropertyChanged("TwoPreviewPerRow");
                // Only a true value pushes a count. Setting the flag to false keeps the current
                // MaxPreviewsPerRowCount and does not touch the other three flags. The same
                // applies to the three setters below.
                if (mTwoPreviewPerRow)
                {
                    MaxPreviewsPerRowCount = 2;
                }
            }
        }

        public bool ThreePreviewPerRow
        {
            get { return mThreePreviewPerRow; }
            set
            {
                if (mThreePreviewPerRow == value) return;
                mThreePreviewPerRow = value;
                OnPropertyChanged("ThreePreviewPerRow");
                if (mThreePreviewPerRow)
                {
                    MaxPreviewsPerRowCount = 3;
                }
            }
        }

        public bool FourPreviewPerRow
        {
            get { return mFourPreviewPerRow; }
            set
            {
                if (mFourPreviewPerRow == value) return;
                mFourPreviewPerRow = value;
                OnPropertyChanged("FourPreviewPerRow");
                if (mFourPreviewPerRow)
                {
                    MaxPreviewsPerRowCount = 4;
                }
            }
        }

        public bool FivePreviewPerRow
        {
            get { return mFivePreviewPerRow; }
            set
            {
                if (mFivePreviewPerRow == value) return;
                mFivePreviewPerRow = value;
                OnPropertyChanged("FivePreviewPerRow");
                if (mFivePreviewPerRow)
                {
                    MaxPreviewsPerRowCount = 5;
                }
            }
        }
    }
}
