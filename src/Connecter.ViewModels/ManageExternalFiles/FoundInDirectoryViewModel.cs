/*
 * Holds one alternative directory path for a parent file entry and lets the user swap it with the
 * parent's current directory. Choosing it for one file swaps the two paths and closes the parent's
 * drop-down. Applying it to all files goes through every file entry under the parent's parent. Any
 * entry holding the chosen path swaps with its own file, and then every file is pointed at that
 * path.
 */
namespace Connecter.ViewModels.ManageExternalFiles
{
    using System.Windows.Input;
    using Connecter.IO;
    using sybelio.Presentation.WPF.Commands;

    internal class FoundInDirectoryViewModel : BaseViewModel
    {
        private DirectoryPath mFullPath = DirectoryPath.Empty;
        private readonly ExternalFileViewModel mParent;

        public FoundInDirectoryViewModel(ExternalFileViewModel parent, DirectoryPath directoryPath)
        {
            mParent = parent;
            FullPath = directoryPath;
            mSetFoundInDirectoryCommand = new DelegateCommand(SetFoundInDirectoryAction);
            mSetDirectoryToAllExternalFilesCommand = new DelegateCommand(SetDirectoryToAllExternalFilesCommandAction);
        }

        public DirectoryPath FullPath
        {
            get { return mFullPath; }
            set
            {
                // Skips the change notification when the value is unchanged.
                if (mFullPath == value)
                {
                    return;
                }
                mFullPath = value;
                OnPropertyChanged(() => FullPath);
            }
        }

        #region SetFoundInDirectoryCommand

        readonly DelegateCommand mSetFoundInDirectoryCommand;

        public ICommand SetFoundInDirectoryCommand
        {
            get { return mSetFoundInDirectoryCommand; }
        }

        /// <summary>
        /// Swaps paths with the parent: if the parent is at A and this entry holds B, the parent
        /// moves to B and this entry then holds A.
        /// </summary>
        void SetFoundInDirectoryAction()
        {
            var currentDirectory = mParent.FoundInDirectoryFullPath;

            mParent.FoundInDirectoryFullPath = FullPath;

            FullPath = currentDirectory;

            mParent.IsFoundInDirectoriesDropDownOpen = false;
        }

        #endregion

        #region SetDirectoryToAllExternalFilesCommand

        readonly DelegateCommand mSetDirectoryToAllExternalFilesCommand;

        public ICommand SetDirectoryToAllExternalFilesCommand
        {
            get { return mSetDirectoryToAllExternalFilesCommand; }
        }

        void SetDirectoryToAllExternalFilesCommandAction()
        {
            // Copied first because this entry's own Update call in the loop swaps its FullPath,
            // which would change the path given to later files.
            var directoryPath = FullPath;
            
            foreach (ExternalFileViewModel externalFileViewModel in mParent.Parent.ExternalFiles)
            {
                foreach(FoundInDirectoryViewModel directoryViewModel in externalFileViewModel.FoundInDirectories)
                {
                    directoryViewModel.Update(directoryPath);
                }

                // Also sets files that had no matching entry, so every file ends on the chosen
                // path.
                externalFileViewModel.FoundInDirectoryFullPath = directoryPath;
            }

            mParent.IsFoundInDirectoriesDropDownOpen = false;
        }

        #endregion

        
        /// <summary>
        /// Only an entry equal to the given path swaps: with the parent at C and the given path B,
        /// an entry holding B takes C, while an entry holding D is left alone.
        /// </summary>
        internal void Update(DirectoryPath directoryPath)
        {
            if (directoryPath != FullPath)
            {
                return;
            }

            var currentDirectory = mParent.FoundInDirectoryFullPath;
            mParent.FoundInDirectoryFullPath = directoryPath;
            FullPath = currentDirectory;
        }
    }
}
