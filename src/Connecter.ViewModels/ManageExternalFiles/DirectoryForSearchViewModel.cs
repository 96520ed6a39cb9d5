using Connecter.IO;

namespace Connecter.ViewModels.ManageExternalFiles
{
    /// <summary>
    /// One folder of the list the missing external files are searched in: ticked folders are
    /// searched, locked folders stay in the saved list however many folders are added later.
    /// </summary>
    internal class DirectoryForSearchViewModel : BaseViewModel
    {
        private bool mIsSelected;
        private bool mIsLocked;

        public DirectoryPath DirectoryFullPath { get; private set; }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                if (mIsSelected == value)
                    return;

                mIsSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsLocked
        {
            get { return mIsLocked; }
            set
            {
                if (mIsLocked == value)
                    return;

                mIsLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }

        public DirectoryForSearchViewModel(DirectoryPath directoryFullPath, bool isLocked = false)
        {
            DirectoryFullPath = directoryFullPath;
            mIsLocked = isLocked;
        }
    }
}
