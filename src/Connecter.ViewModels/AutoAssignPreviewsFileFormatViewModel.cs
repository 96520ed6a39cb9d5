/*
 * One checkbox row for a single file extension: IsChecked marks the extension as selected, and
 * IsEnabled, true from construction, lets the owning list lock the row. Both setters raise
 * PropertyChanged only when the value changes, which the owning list relies on to track checked
 * rows.
 */
namespace Connecter.ViewModels
{
    internal class AutoAssignPreviewsFileFormatViewModel : BaseViewModel
    {
        protected readonly string mExtension;
        public string Extension
        {
            get { return mExtension; }
        }

        protected bool mIsEnabled;
        public bool IsEnabled
        {
            get { return mIsEnabled; }
            set
            {
                if (mIsEnabled == value) return;

                mIsEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        protected bool mIsChecked;
        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                if (mIsChecked == value) return;

                mIsChecked = value;
                OnPropertyChanged("IsChecked");
            }
        }

        public AutoAssignPreviewsFileFormatViewModel(string extension)
        {
            IsEnabled = true;
            mExtension = extension;
        }
    }
}
