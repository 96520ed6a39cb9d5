/*
 * One checkable file extension inside a FileFormatsViewModelBase dropdown. Toggling it raises its
 * own change notice and then reports to the parent, which refreshes its all-selected flag. Update
 * copies the checked state into a FileFormatsSetting.
 */
using Connecter.IO;

namespace Connecter.ViewModels
{
    public class FileFormatViewModel : BaseViewModel
    {
        private readonly FileFormatsViewModelBase mParent;
        private bool mIsChecked;
        
        public FileExtension Extension { get; private set; }
        
        public bool IsChecked
        {
            get { return mIsChecked; }
            set
            {
                if (mIsChecked == value)
                {
                    return;
                }

                mIsChecked = value;
                OnPropertyChanged(nameof(IsChecked));
                mParent.FileFormatChanged(this);
            }
        }

        public FileFormatViewModel(FileFormatsViewModelBase parent, FileExtension extension, bool isChecked)
        {
            mParent = parent;
            Extension = extension;
            // Sets the field directly rather than through IsChecked, so construction does not call
            // back into a parent whose list is still being built.
            mIsChecked = isChecked;
        }

        public void Update(FileFormatsSetting setting)
        {
            if (IsChecked)
            {
                setting.AddExtension(Extension);
            }
            else
            {
                setting.RemoveExtension(Extension);
            }
        }
    }
}
