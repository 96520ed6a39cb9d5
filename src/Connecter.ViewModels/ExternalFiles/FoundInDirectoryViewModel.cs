/*
 * Represents one alternative directory in a file's found-in drop-down and lets the user promote
 * it, either for that file alone or for every file in the parent list. Promotion swaps values: the
 * chosen directory becomes the file's FoundInDirectoryFullPath and this entry takes the previous
 * one, so the list keeps its length.
 */
using System.Windows.Input;
using sybelio.Presentation.WPF.Commands;

namespace Connecter.ViewModels.ExternalFiles
{
    internal class FoundInDirectoryViewModel: BaseViewModel
    {
        private readonly ExternalFileViewModel mParent;
        private string mFullPath;
        private readonly DelegateCommand mSetFoundInDirectoryCommand;
        private readonly DelegateCommand mSetDirectoryToAllExternalFilesCommand;

        public string FullPath
        {
            get
            {
                return mFullPath;
            }
            set
            {
                if (string.Equals(mFullPath, value))
                {
                    return;
                }

                mFullPath = value;
                OnPropertyChanged(() => FullPath);
            }
        }

        public ICommand SetFoundInDirectoryCommand
        {
            get
            {
                return mSetFoundInDirectoryCommand;
            }
        }

        private void SetFoundInDirectoryAction()
        {
            var fullPath = mParent.FoundInDirectoryFullPath;
            // Example: a file found in A, with this entry showing B. Afterwards the file uses B
            // and this entry shows A, and then the drop-down closes.
            mParent.FoundInDirectoryFullPath = FullPath;
            FullPath = fullPath;
            mParent.IsFoundInDirectoriesDropDownOpen = false;
        }

        public ICommand SetDirectoryToAllExternalFilesCommand
        {
            get
            {
                return mSetDirectoryToAllExternalFilesCommand;
            }
        }

        private void SetDirectoryToAllExternalFilesCommandAction()
        {
            // Captured first because this entry's own Update, reached inside the loop, rewrites
            // FullPath.
            var fullPath = FullPath;

            // For each file, any entry matching this directory swaps with that file's current
            // choice, and then the file's choice is set to the directory. That second step covers
            // files with no matching entry; where the swap already set the value, the setter
            // ignores it.
            foreach (ExternalFileViewModel file in mParent.Parent.ExternalFiles)
            {
                foreach (FoundInDirectoryViewModel foundIn in file.FoundInDirectories)
                {
                    foundIn.Update(fullPath);
                }

                file.FoundInDirectoryFullPath = fullPath;
            }

            mParent.IsFoundInDirectoriesDropDownOpen = false;
        }

        public FoundInDirectoryViewModel(ExternalFileViewModel parent, string fullPath)
        {
            mParent = parent;
            FullPath = fullPath;

            mSetFoundInDirectoryCommand = new DelegateCommand(SetFoundInDirectoryAction);
            mSetDirectoryToAllExternalFilesCommand = new DelegateCommand(SetDirectoryToAllExternalFilesCommandAction);
        }

        internal void Update(string directoryFullPath)
        {
            // Case-insensitive match. Entries that don't match are left untouched.
            if (directoryFullPath.ExactMatchNoCase(FullPath))
            {
                var foundInDirectoryFullPath = mParent.FoundInDirectoryFullPath;
                mParent.FoundInDirectoryFullPath = directoryFullPath;
                FullPath = foundInDirectoryFullPath;
            }
        }
    }
}
